// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the services ApplicationContext.Current.Services offers.
namespace Umbraco.Core.Services
{
    public class ServiceContext
    {
        public IContentService ContentService { get; } = new ContentService();
        public IContentTypeService ContentTypeService { get; } = new ContentTypeService();
        public IRelationService RelationService { get; } = new RelationService();
        public IMemberService MemberService { get; } = new MemberService();
    }
}
