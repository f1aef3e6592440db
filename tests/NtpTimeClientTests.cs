/*
 * Tests the Shanghai-time query against a one-shot local UDP responder and against a host that
 * cannot resolve. Both tests swap the shared static server name and restore it in finally, so
 * other tests keep the original.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace brabeTra.Tests
{
    public class NtpTimeClientTests
    {
        [Fact]
        public async Task ReadsServerTimeInShanghaiZone()
        {
            // 本机上的小型 NTP 应答器：发送时间为 2024-02-29T16:30:15.250Z
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123)))
            {
                // Runs concurrently because the time query blocks until it gets a reply or fails.
                var answer = Task.Run(async () =>
                {
                    var request = await server.ReceiveAsync();
                    var reply = new byte[48];
                    reply[0] = 0x1C;
                    var seconds = (uint)(new DateTime(2024, 2, 29, 16, 30, 15, DateTimeKind.Utc) - new DateTime(1900, 1, 1)).TotalSeconds;
                    // Big-endian seconds since 1900 go into bytes 40 to 43, the NTP transmit
                    // timestamp.
                    BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)seconds)).CopyTo(reply, 40);
                    // 0x40000000 is a quarter of 2^32, so the fraction field adds 0.250 s.
                    BitConverter.GetBytes(IPAddress.HostToNetworkOrder(0x40000000)).CopyTo(reply, 44);
                    await server.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                });
                var saved = NtpTimeClient.NtpServer;
                NtpTimeClient.NtpServer = "127.0.0.1";
                try
                {
                    var time = NtpTimeClient.GetShanghaiTime();
                    // 16:30:15.250 UTC plus eight hours crosses midnight into 1 March, because
                    // 2024 is a leap year.
                    Assert.Equal(DateTimeOffset.Parse("2024-03-01T00:30:15.250+08:00"), time);
                    Assert.Equal(TimeSpan.FromHours(8), time.Offset);
                    await answer;
                }
                finally
                {
                    NtpTimeClient.NtpServer = saved;
                }
            }
        }

        [Fact]
        public void FallsBackToLocalClockWhenServerCannotResolve()
        {
            var saved = NtpTimeClient.NtpServer;
            // The .invalid domain is reserved and never resolves, which forces the local-clock
            // fallback.
            NtpTimeClient.NtpServer = "ntp.invalid";
            try
            {
                var time = NtpTimeClient.GetShanghaiTime();
                Assert.Equal(TimeSpan.FromHours(8), time.Offset);
                Assert.InRange((time - DateTimeOffset.UtcNow).Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(5));
            }
            finally
            {
                NtpTimeClient.NtpServer = saved;
            }
        }
    }
}
