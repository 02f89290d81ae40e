namespace Ozeki.VoIP
{
    /// <summary>
    /// The identifier of a request task.
    /// </summary>
    public class CallRequestTaskID
    {
        /// <summary>
        /// SIP Method of the request
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// SIP CSeq of the request
        /// </summary>
        public int CSeq { get; set; }

        /// <summary>
        /// Call ID of the request
        /// </summary>
        public string CallID { get; set; }

        /// <summary>
        /// true if the request is to be sent in this direction
        /// </summary>
        public bool SendRequest { get; set; }

        /// <summary>
        /// Initializes a new instance of the CallRequestTaskID class 
        /// </summary>
        /// <param name="method"> The method identifier</param>
        /// <param name="cSeq"> The number of the request</param>
        /// <param name="callID"> The identification string of the call</param>
        /// <param name="send">True if the request is to be sent back</param>
        public CallRequestTaskID(string method, int cSeq, string callID, bool send)
        {
            this.Method = method;
            this.CSeq = cSeq;
            // Null becomes empty so GetHashCode and Equals need not handle a null Call-ID; Method
            // is not normalized and must not be null.
            this.CallID = callID ?? string.Empty;
            this.SendRequest = send;
        }

        /// <summary>
        /// Generates a hashcode
        /// </summary>
        /// <returns>The generated hashcode</returns>
        public override int GetHashCode()
        {
            // Values are added, so swapped fields can collide; that is acceptable because Equals
            // compares every field.
            return CSeq.GetHashCode() + CallID.GetHashCode() + Method.GetHashCode() + SendRequest.GetHashCode();
        }

        /// <summary>
        /// Equality check
        /// </summary>
        /// <param name="obj">The object to be checked</param>
        /// <returns>True if they are the same</returns>
        public override bool Equals(object obj)
        {
            var other = obj as CallRequestTaskID;

            if (other == null)
            {
                return false;
            }

            // Ordinal, case-sensitive comparison, which is why callers upper-case the method.
            if (this.Method != other.Method)
            {
                return false;
            }

            if (this.CSeq != other.CSeq)
            {
                return false;
            }

            if (this.CallID != other.CallID)
            {
                return false;
            }

            if (this.SendRequest != other.SendRequest)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The CallRequestTaskID to string
        /// </summary>
        public override string ToString()
        {
            // SendRequest is left out, so two IDs that differ only in direction print the same.
            return $"{this.Method} {this.CSeq}-{this.CallID}";
        }
    }
}
