/*
 * Pairs a job offset with a test offset; both start at -1 until assigned.
 */
namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public class OffsetValues
    {
        public long JobOffset { get; set; }

        public long TestOffset { get; set; }

        public OffsetValues()
        {
            JobOffset = -1;
            TestOffset = -1;
        }
    }
}
