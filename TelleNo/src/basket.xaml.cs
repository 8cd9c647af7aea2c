using System.Activities;

namespace TelleNo
{
    public partial class Basket : Activity
    {
    }
}
