/*
 * Produces predictable, numbered identifiers for tests. Each kind keeps its own counter, so the
 * first CreateFromTag call returns "from-tag-1" and the next returns "from-tag-2".
 */
using System.Threading;

namespace Ozeki.VoIP
{
    public class TestIDFactory : IIDFactory
    {
        private int fromTag;

        private int toTag;

        private int callId;

        private int branch;

        public TestIDFactory()
        {
            fromTag = 0;
            toTag = 0;
            callId = 0;
            branch = 0;
        }

        public string CreateFromTag()
        {
            // Interlocked.Increment keeps numbers distinct when several threads create IDs at
            // once; the counter starts at 0, so numbering begins at 1.
            return "from-tag-" + Interlocked.Increment(ref fromTag).ToString();
        }

        public string CreateToTag()
        {
            return "to-tag-" + Interlocked.Increment(ref toTag).ToString();
        }

        public string CreateCallID()
        {
            return "call-id-" + Interlocked.Increment(ref callId).ToString();
        }

        public string CreateBranch()
        {
            return "branch-" + Interlocked.Increment(ref branch).ToString();
        }
    }
}
