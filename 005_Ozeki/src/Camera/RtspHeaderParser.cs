/*
 * Routes LLParser's ParseFunction hook to an abstract Parse, so each header parser only implements
 * Parse.
 */
using Ozeki.Common;

namespace Ozeki.Camera
{
    public abstract class RtspHeaderParser : LLParser<BaseRtspHeader>, IHeaderParser<BaseRtspHeader>
    {
        protected abstract BaseRtspHeader Parse();

        protected override BaseRtspHeader ParseFunction()
        {
            return Parse();
        }
    }
}
