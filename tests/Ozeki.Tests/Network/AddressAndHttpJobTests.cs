/*
 * Checks the address helpers on fixed and loopback addresses. It then runs HttpRequest against a
 * Listener on a loopback port that echoes each request's message back with got in front. The
 * handler records every message, and paths starting with /missing or /slow make it answer 404 or
 * answer late. This reaches errors and timeouts without any outside server.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Ozeki.Network;
using Xunit;

namespace Ozeki.Tests.Network
{
    /// <summary>
    /// Local address and subnet helpers, and the HTTP client against the embedded HTTP listener on
    /// 127.0.0.1.
    /// </summary>
    public class AddressAndHttpJobTests
    {
        [Fact]
        public void LocalAddress_ForLoopbackRemote_AndSubnetHelpers()
        {
            Assert.Equal("127.0.0.1", NetworkAddressHelper.GetLocalAddress("127.0.0.1"));
            Assert.Equal(IPAddress.Loopback, NetworkAddressHelper.GetLocalIP());

            // Loopback counts as local, with an 8-bit prefix and mask 255.0.0.0.
            NetworkInfo loopback = IPAddressExtensions.GetNetworkInformation(IPAddress.Parse("127.0.0.5"));
            Assert.True(loopback.IsLocalNetworkAddress);
            Assert.Equal(IPAddress.Parse("255.0.0.0"), loopback.NetMask);
            Assert.Equal(8, loopback.PrefixLength);

            IPAddress address = IPAddress.Parse("192.168.77.130");
            IPAddress mask = IPAddress.Parse(NetworkAddressHelper.ConvertPrefixToSubnet(25));
            Assert.Equal(IPAddress.Parse("255.255.255.128"), mask);
            Assert.Equal(25, NetworkAddressHelper.ConvertSubnetToPrefix(mask.ToString()));
            Assert.Equal(IPAddress.Parse("192.168.77.255"), address.GetBroadcastAddress(mask));
            Assert.Equal(IPAddress.Parse("192.168.77.128"), address.GetNetworkAddress(mask));
            Assert.True(IPAddressExtensions.IsInSameSubnetIPv4(address, IPAddress.Parse("192.168.77.200"), mask));
            Assert.False(IPAddressExtensions.IsInSameSubnetIPv4(address, IPAddress.Parse("192.168.77.100"), mask));
            // An address no interface holds falls back to a /24 mask.
            Assert.True(IPAddress.Parse("198.51.100.7").IsInSameSubnet(IPAddress.Parse("198.51.100.200")));
        }

        [Fact]
        public void HttpRequest_GetAndPost_SyncAndAsync_ReachListener_AndReportErrorsAndTimeout()
        {
            int port = Loopback.FreePort();
            var listener = new Listener(new List<string> { "127.0.0.1:" + port });
            var bodies = new ConcurrentQueue<string>();
            listener.RequestReceived += (s, e) =>
            {
                bodies.Enqueue(e.Message);
                // Errors while answering are caught, so a late answer to /slow after the listener
                // stopped does not escape the handler.
                try
                {
                    if (e.Context.Request.RawUrl.StartsWith("/slow"))
                    {
                        // Answered after the client gave up, when the listener may be stopped.
                        Thread.Sleep(1500);
                    }
                    e.Context.Response.StatusCode = e.Context.Request.RawUrl.StartsWith("/missing") ? 404 : 200;
                    byte[] answer = Encoding.UTF8.GetBytes("got " + e.Message);
                    e.Context.Response.OutputStream.Write(answer, 0, answer.Length);
                    e.Context.Response.Close();
                }
                catch (Exception)
                {
                }
            };
            listener.Start();
            string uri = "http://127.0.0.1:" + port + "/";
            try
            {
                // A GET hands the listener its query string and a POST its body. The POST body
                // x=hello+world%21 comes back form-decoded as x=hello world!.
                var get = new HttpRequest(uri, 5) { MethodType = HttpMethodType.GET, QueryString = "a=1" };
                Assert.Equal(HttpSendStatus.OK, get.Send().Status);
                Assert.Equal(200, get.Response.StatusCode);
                Assert.Equal("got a=1", get.Response.Data);

                var post = new HttpRequest(uri, 5) { Data = Encoding.UTF8.GetBytes("x=hello+world%21") };
                Assert.Equal(HttpSendStatus.OK, post.Send().Status);
                Assert.Equal("got x=hello world!", post.Response.Data);

                foreach (HttpMethodType method in new[] { HttpMethodType.GET, HttpMethodType.POST })
                {
                    // Each request carries both a query and a body, and the echo shows which one
                    // the method sent: b=2 for GET, b=3 for POST. The answer arrives through
                    // AsyncResponseReceived, which completes the task source.
                    var async = new HttpRequest(uri, 5) { MethodType = method, QueryString = "b=2", Data = Encoding.UTF8.GetBytes("b=3") };
                    var response = new TaskCompletionSource<HttpResponse>();
                    async.AsyncResponseReceived += (s, e) => response.TrySetResult(e);
                    Assert.True(async.SendAsync());
                    Assert.Equal(method == HttpMethodType.GET ? "got b=2" : "got b=3", response.Wait().Data);
                }

                var missing = new HttpRequest(uri + "missing", 5) { MethodType = HttpMethodType.GET };
                // A 404 status is reported as ProtocolError rather than OK.
                Assert.Equal(HttpSendStatus.ProtocolError, missing.Send().Status);

                var slow = new HttpRequest(uri + "slow", 1) { MethodType = HttpMethodType.GET };
                // The handler sleeps 1500 ms on /slow, longer than this request's 1 allows, so the
                // send ends with Timeout.
                Assert.Equal(HttpSendStatus.Timeout, slow.Send().Status);

                // A string that is not a URI is reported as InvalidURI.
                Assert.Equal(HttpSendStatus.InvalidURI, new HttpRequest("no uri", 1) { MethodType = HttpMethodType.GET }.Send().Status);
            }
            finally
            {
                listener.Stop();
            }
            // Checked after the listener stopped, against the messages the handler recorded.
            Assert.Contains("x=hello world!", bodies);
        }
    }
}
