/*
 * Value classes derived from Where that compare by content: three marker classes, an interval of
 * response codes and a single response code.
 */
namespace Ozeki.VoIP
{
    internal abstract class Where { protected Where() { } }
    /// <summary>
    /// Any two instances of this class are equal. The distinct fixed hashes 1, 2 and 3 for this
    /// class and the next two fit that rule.
    /// </summary>
    internal class R : Where { public override bool Equals(object obj) { return obj is R; } public override int GetHashCode() { return 1; } }
    internal class r : Where { public override bool Equals(object obj) { return obj is r; } public override int GetHashCode() { return 2; } }
    internal class c : Where { public override bool Equals(object obj) { return obj is c; } public override int GetHashCode() { return 3; } }
    /* defines minimum and maximum response codes */
    internal class ResponseInverval : Where
    {
        public int Minimum { get; private set; }
        public int Maximum { get; private set; }
        public ResponseInverval(int min, int max)
        {
            this.Minimum = min;
            this.Maximum = max;
        }
        public override bool Equals(object obj)
        {
            ResponseInverval t = obj as ResponseInverval;
            if (t == null)
            {
                return false;
            }
            return this.Minimum == t.Minimum && this.Maximum == t.Maximum;
        }
        /// <summary>
        /// Sum-based hash, so Nxx(2) hashes to 4 + 200 + 299 = 503. Different intervals can share a
        /// hash, and Equals still separates them.
        /// </summary>
        public override int GetHashCode()
        {
            return 4 + this.Minimum + this.Maximum;
        }
        /// <summary>
        /// Builds the hundred-code block for class n; for example, Nxx(4) gives Minimum 400 and
        /// Maximum 499.
        /// </summary>
        public static ResponseInverval Nxx(int n)
        {
            return new ResponseInverval(n * 100, n * 100 + 99);
        }
    }
    /* given specific response code */
    internal class ConcreteResponse : Where
    {
        public int ResponseCode { get; private set; }
        public ConcreteResponse(int c)
        {
            this.ResponseCode = c;
        }
        public override bool Equals(object obj)
        {
            ConcreteResponse t = obj as ConcreteResponse;
            if (t == null)
            {
                return false;
            }
            return this.ResponseCode == t.ResponseCode;
        }
        /// <summary>
        /// Offset by 5, so code 200 hashes to 205.
        /// </summary>
        public override int GetHashCode()
        {
            return 5 + ResponseCode;
        }
    }
}
