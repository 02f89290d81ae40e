/*
 * Serial configuration for an ultrasonic sensor, plus a test emulator that answers each getvalue
 * poll with a getvalue_resp. The emulator copies the request's id and t parameters into the reply
 * so that it matches the request.
 */
using System.Xml.Serialization;
using System.IO.Ports;


namespace Ozeki
{
    [OzA_NiceTypeName("Ultrasonic")]
    [OzA_FormHeader(DescriptionLabel = "Setup your ultrasonic distance sensor.")]
    [OzA_Icon("UltraSonicControllerTypeIcon.svg")]
    public class OzUltraSonicControllerConfig : OzConf_DeviceSerial
    {
        /// <summary>
        /// Adds nothing to the base serial configuration; the class exists to carry its own display
        /// attributes.
        /// </summary>
        public OzUltraSonicControllerConfig()
            : base()
        {
        }
    }


    /// <summary>
    /// Answers getvalue (the poll) with getvalue_resp, echoing id and t.
    /// </summary>
    public class OzUltraSonicSensorEmulator : DeviceEmulator
    {
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            // The incoming PDU is stored first so that TryAddParameter can copy values from it
            // into the reply.
            Pdu = pdu;
            if (pdu.Command == "getvalue")
            {
                Resp = OzPDULineProtocol.CreatePDU("getvalue_resp");
            }
            // With no reply prepared, nothing is sent.
            if (Resp == null) { return; }
            TryAddParameter("id");
            TryAddParameter("t");
            SendPDU(Resp);
        }
    }
}
