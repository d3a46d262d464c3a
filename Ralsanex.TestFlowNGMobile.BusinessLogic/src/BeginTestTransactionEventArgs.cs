/*
 * Event arguments carrying the unique id of the test whose transaction begins.
 */
using System;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public class BeginTestTransactionEventArgs : EventArgs
    {
        public Guid TestUniqueId { get; }
        public BeginTestTransactionEventArgs(Guid testUniqueId)
        {
            this.TestUniqueId = testUniqueId;
        }
    }
}
