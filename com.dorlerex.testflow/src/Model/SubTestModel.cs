/*
 * Data holder for one sub-test: its verdict, whether it has comments, and the three GUIDs that
 * identify its category, test and object.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using System;

namespace Ralsanex.TestFlowNGMobile.App.Model
{
    public class SubTestModel
    {
        public bool HasComments { get; set; }
        public TestVerdict Verdict { get; set; }
        public Guid TestCategoryGuid { get; set; }
        public Guid TestIdentifierGuid { get; set; }
        public Guid TestObjectUniqueIdentifier { get; set; }
    }
}
