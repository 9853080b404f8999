using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MjLib
{
    /// <summary>이 PC 의 정보 (작업 기록의 PC 정보 열에 씁니다)</summary>
    public class MyPC
    {
        /// <summary>
        /// Cached IP text. Null means it has not been looked up yet. Once set, even to the loopback
        /// fallback, it is never refreshed for this instance.
        /// </summary>
        private string m_ipAddress;

        public string MyComputerName
        {
            get { return Environment.MachineName; }
        }

        /// <summary>첫 번째 동작 중인 네트워크 카드의 MAC 주소 (없으면 빈 문자열)</summary>
        public string MacAddress
        {
            get
            {
                try
                {
                    // Takes the first interface, in enumeration order, that is Up and not
                    // Loopback, so a virtual or tunnel adapter can win. PhysicalAddress.ToString
                    // gives hex digits with no separators.
                    NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                        .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up
                            && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                    return nic == null ? string.Empty : nic.GetPhysicalAddress().ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>이 PC 의 IP 주소. 바깥 서버에 묻지 않고 이 PC 의 주소를 한 번 읽어 둡니다.</summary>
        public string ExternalIPAddress
        {
            get
            {
                if (m_ipAddress == null)
                {
                    try
                    {
                        // Resolves this host's own name instead of asking an outside service, so
                        // behind NAT the result is a LAN address despite the property name. The
                        // first IPv4 address that is not loopback wins, and IPv6 addresses are
                        // skipped.
                        IPAddress ip = Dns.GetHostAddresses(Dns.GetHostName())
                            .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                        m_ipAddress = ip == null ? IPAddress.Loopback.ToString() : ip.ToString();
                    }
                    catch (Exception)
                    {
                        m_ipAddress = IPAddress.Loopback.ToString();
                    }
                }
                return m_ipAddress;
            }
        }

        public OperatingSystem OS
        {
            get { return Environment.OSVersion; }
        }

        public bool Is64bitOS
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        /// <summary>운영체제 이름 (예: "Windows 10")</summary>
        public static string GetOSName(OperatingSystem _os)
        {
            // Non-NT platforms, such as Unix, just return the PlatformID name.
            if (_os.Platform != PlatformID.Win32NT)
                return _os.Platform.ToString();

            Version v = _os.Version;
            // Windows 11 still reports major version 10, so build 22000 tells them apart:
            // 10.0.22631 gives "Windows 11" and 10.0.19045 gives "Windows 10".
            if (v.Major >= 10)
                return v.Build >= 22000 ? "Windows 11" : "Windows 10";
            if (v.Major == 6)
            {
                switch (v.Minor)
                {
                    case 0: return "Windows Vista";
                    case 1: return "Windows 7";
                    case 2: return "Windows 8";
                    case 3: return "Windows 8.1";
                }
            }
            // Unlisted versions fall through to raw numbers: 5.1 gives "Windows 5.1", and 6.4
            // gives "Windows 6.4" because the switch has no case for it.
            return "Windows " + v.Major + "." + v.Minor;
        }
    }
}
