/*
 * A transport parameter named after TransportParamType.Mode, whose value is a list of RTSP
 * methods.
 */
using System.Collections.Generic;

namespace Ozeki.Camera
{
    /// <summary>
    /// Implementation of the RTSP Mode transport parameter object.
    /// 
    /// ModeParam IS-A TransportParam.
    /// </summary>
    public class ModeParam : TransportParam
    {
        public List<RtspMethod> Methods { get; private set; }
        public ModeParam(List<RtspMethod> methods)
            : base(TransportParamType.Mode.ToString())
        {
            // The list is stored by reference, so later changes by the caller show up in GetValue.
            Methods = methods;
        }

        protected override string GetValue()
        {
            List<string> strings = new List<string>();
            foreach (RtspMethod item in Methods)
	        {
		        strings.Add(item.AsRtspString());
	        }
            // The method strings are joined by commas without spaces inside one pair of double
            // quotes; an empty list gives "".
            return string.Format("\"{0}\"", string.Join(",", strings));
        }
    }
}
