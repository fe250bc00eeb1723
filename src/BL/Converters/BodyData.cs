/*
 * Holds one converted clip: full and selected HTML, whether a selection was used, a success flag,
 * and the inline image resources for each.
 */
using System.Collections.Generic;
using ObvoTor.BL.Models;

namespace ObvoTor.BL.Converters
{
    public class BodyData
    {
        public string Body;
        public string SelectedBody;
        public bool IsBodyPartSelected;
        public bool IsCorrect = true;
        public List<ResourceAttachment> InlinedResources = new List<ResourceAttachment>();
        public List<ResourceAttachment> InlinedSelectedResources = new List<ResourceAttachment>();
    }
}
