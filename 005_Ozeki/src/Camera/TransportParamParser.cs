/*
 * Parses one Transport parameter, such as "client_port=5000-5001", into a typed TransportParam.
 * ParseFunction reads the name token. ParserByType maps the name to a TransportParamType, consumes
 * an optional '=' and spaces, then reads the value in the form that type needs. Null is returned
 * when no name is present or the value does not fit the type. unicast and multicast need no value
 * at all.
 */
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Camera
{
    internal class TransportParamParser : LLParser<TransportParam>
    {
        protected override TransportParam ParseFunction()
        {
            SkipSpaces();
            string? type = PToken();

            if (string.IsNullOrEmpty(type))
            {
                return null;
            }

            return ParserByType(type!);
        }

        private TransportParam? ParserByType(string type)
        {
            TransportParamType transportParamType = TransportParamTypeEx.FromString(type);

            // The '=' is consumed before the switch for every type, and s records whether it was
            // present. Destination and Ssrc require it; other types read their value either way.
            var s = PChar('='); SkipSpaces();

            switch (transportParamType)
            {
                case TransportParamType.Unicast:
                    return new GenericTransportParam("", "unicast");
                case TransportParamType.Multicast:
                    return new GenericTransportParam("", "multicast");
                case TransportParamType.Destination:
                    if (!s) return null;
                    return new DestinationTransportParam(PWord());
                case TransportParamType.Interleaved:
                    // The rest of the line becomes the interleaved value, including anything that
                    // follows it.
                    return new InterleavedTransportParam(PGetLine());
                case TransportParamType.Append:
                    return null;
                case TransportParamType.Ttl:
                    {
                        int? ttl = PInt();

                        if (!ttl.HasValue)
                        {
                            return null;
                        }

                        return new TtlTransportParam(ttl.Value);
                    }
                case TransportParamType.Layers:
                    return null;
                case TransportParamType.Port:
                    return PortTransportParam.CreatePort(0, 0);
                // "5000-5001" gives start 5000 and end 5001, and "5000" gives 5000 with no end.
                // "5000-" gives null, because a dash must be followed by a number.
                case TransportParamType.ClientPort:
                    {
                        int? port = PInt();

                        if (!port.HasValue)
                        {
                            return null;
                        }

                        SkipSpaces();
                        s = PChar('-');

                        if (!s)
                        {
                            return PortTransportParam.CreateClientPort(port.Value, null);
                        }

                        int? endPort = PInt();

                        if (!endPort.HasValue)
                        {
                            return null;
                        }

                        return PortTransportParam.CreateClientPort(port.Value, endPort.Value);
                    }
                // Same range rules as client_port.
                case TransportParamType.ServerPort:
                    {
                        int? port = PInt();

                        if (!port.HasValue)
                        {
                            return null;
                        }

                        SkipSpaces();
                        s = PChar('-');

                        if (!s)
                        {
                            return PortTransportParam.CreateServerPort(port.Value, null);
                        }

                        int? endPort = PInt();

                        if (!endPort.HasValue)
                        {
                            return null;
                        }

                        return PortTransportParam.CreateServerPort(port.Value, endPort.Value);
                    }
                case TransportParamType.Ssrc:
                    {
                        if (!s)
                        {
                            return null;
                        }
                        string? value = PWord();

                        return new GenericTransportParam(TransportParamType.Ssrc, value);
                    }
                // For mode="PLAY,RECORD", the text up to the closing quote is split on commas, and
                // each trimmed piece is mapped to an RtspMethod. The closing quote and one
                // following comma are then consumed if present.
                case TransportParamType.Mode:
                    PChar('"');
                    List<RtspMethod> methodList = new List<RtspMethod>();
                    string? methods = PUntil('"');

                    if (string.IsNullOrEmpty(methods))
                    {
                        return null;
                    }

                    foreach (string method in methods.Split(','))
                    {
                        // Reassigning methods here does not change the loop, because Split has
                        // already produced the array.
                        methods = method.Replace("\"", "").Trim();
                        RtspMethod rtspMethod  = RtspMethodEx.AsRtspMethod(methods);
                        methodList.Add(rtspMethod);
                    }

                    PChar('"');
                    PChar(',');

                    return new ModeParam(methodList);
                default:
                    // Unlisted names are kept as a generic name/value pair holding the next word.
                    string content = PWord();
                    return new GenericTransportParam(type, content);
            }
        }
    }
}
