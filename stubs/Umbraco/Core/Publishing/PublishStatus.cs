// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the result of ContentService.SaveAndPublishWithStatus.
using Umbraco.Core.Models;

namespace Umbraco.Core.Publishing
{
    public enum PublishStatusType
    {
        Success
    }

    public class PublishStatus
    {
        public PublishStatus(IContent content, PublishStatusType statusType)
        {
            ContentItem = content;
            StatusType = statusType;
        }

        public IContent ContentItem { get; private set; }
        public PublishStatusType StatusType { get; private set; }
    }
}
