/*
 * Gets the current time from an NTP server over UDP and returns it as Shanghai local time.
 * GetShanghaiTime tries the network time and, on any exception, uses the machine's UTC clock
 * instead. Both paths go through ConvertToShanghaiTime, which uses a fixed +8 hour offset if the
 * time zone cannot be found.
 */
using System;
using System.Net;
using System.Net.Sockets;

public static class NtpTimeClient
{
    public static string NtpServer = "ntp.aliyun.com";
    private const int TimeoutMs = 3000;

    public static DateTimeOffset GetShanghaiTime()
    {
        try
        {
            DateTime utcTime = GetNetworkTime();
            return ConvertToShanghaiTime(utcTime);
        }
        catch
        {
            // fallback to local UTC time
            return ConvertToShanghaiTime(DateTime.UtcNow);
        }
    }

    private static DateTime GetNetworkTime()
    {
        byte[] ntpData = new byte[48];
        ntpData[0] = 0x1B; // LI = 0, VN = 3, Mode = 3
        IPAddress[] addresses = Dns.GetHostEntry(NtpServer).AddressList;
        // Uses the first resolved address, with port 123 for NTP.
        IPEndPoint ipEndPoint = new IPEndPoint(addresses[0], 123);

        using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
        {
            // If no reply arrives within 3000 ms, Receive throws, which sends GetShanghaiTime to
            // its local-clock fallback.
            socket.ReceiveTimeout = TimeoutMs;
            socket.Connect(ipEndPoint);
            socket.Send(ntpData);
            socket.Receive(ntpData);
        }

        const byte serverReplyTime = 40;
        ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);
        ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

        intPart = ((uint)intPart).SwapEndian();
        fractPart = ((uint)fractPart).SwapEndian();

        // The transmit timestamp at byte 40 is big-endian seconds since 1900 followed by a 32-bit
        // fraction; the fraction is scaled to milliseconds, so a fraction of 0x80000000 adds 500
        // ms.
        var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000UL);

        // 1. Define the NTP epoch as DateTimeOffset in UTC
        DateTimeOffset ntpEpoch = new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.Zero);
        // 2. Add the milliseconds to get the current time in UTC
        DateTimeOffset networkDateTime = ntpEpoch.AddMilliseconds(milliseconds);
        return networkDateTime.UtcDateTime;
    }

    private static DateTimeOffset ConvertToShanghaiTime(DateTime utcTime)
    {
        try
        {
            // 尝试查找时区
            TimeZoneInfo shanghaiTimeZone = TimeZoneInfo.FindSystemTimeZoneById(
                OperatingSystem.IsWindows() ? "China Standard Time" : "Asia/Shanghai"
            );
            // Both callers pass a UTC-kind DateTime, so the DateTimeOffset starts at offset zero
            // before it is converted.
            return TimeZoneInfo.ConvertTime(new DateTimeOffset(utcTime), shanghaiTimeZone);
        }
        catch
        {
            // fallback to fixed UTC+8
            return new DateTimeOffset(utcTime).ToOffset(TimeSpan.FromHours(8));
        }
    }
}
