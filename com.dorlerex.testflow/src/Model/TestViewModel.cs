using System;

namespace Ralsanex.TestFlowNGMobile.App.Model
{
    /// <summary>
    /// Plain data holder for a test's id, name, type and subtype, plus the GUIDs of the previous
    /// and next objects.
    /// </summary>
    public class TestViewModel
    {
        public Guid PreviousObjectUniqueIdentifier { get; set; }
        public Guid NextObjectUniqueIdentifier { get; set; }
        public Guid TestId { get; set; }
        public String TestName { get; set; }
        public String Type { get; set; }
        public String SubType { get; set; }
    }
}
