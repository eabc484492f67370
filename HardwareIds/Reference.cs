using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;


namespace HardwareIds;

public class Ids
{
    public Ids()
    {
    }

    public string HardwareUuid { get; set; }

    public string HostName { get; set; }

    public IList<string> MacAddressList { get; set; }

    /// <summary>
    /// PhysicalAddress gives twelve hex digits without separators, so two cards join as
    /// "001122334455;AABBCCDDEEFF".
    /// </summary>
    public string MacAddresses => string.Join(";", MacAddressList);
}



public class Reference
{
    /// <summary>
    /// 기기식별자와 호스트네임, 물리적 Mac 주소 list를 리턴한다.
    /// </summary>
    /// <returns>기기식별자와 호스트네임, 물리적 Mac 주소 list</returns>
    /// <remarks>ICS API 용</remarks>
    public static Ids GetIds()
    {
        return new Ids
               {
                       HardwareUuid = GetHardwareUuid(),
                       HostName = GetHostName(),
                       MacAddressList = GetPhysicalMacAddresses()
               };
    }

    /// <summary>
    /// 
    /// 기기식별자 문자열을 리턴한다. 기기식별자가 null이면 ""를 리턴한다.
    /// 
    /// Perforce ICS API를 호출하면서 매번 기기식별자를 가지려 할때
    /// null 처리 코드가 필요 없도록 null 대신 빈 문자열 ""을 리턴한다.
    /// 
    /// </summary>
    /// <returns>기기식별자  문자열</returns>
    /// <remarks>ICS API 용</remarks>
    public static string GetHardwareUuidString()
    {
        return GetHardwareUuid() ?? "";
    }

    private static string GetHardwareUuid()
    {
        // WMI queries run only on Windows.
        var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");

        // Only the first row is read, and First throws when the query returns no rows.
        var managementObject = searcher.Get().Cast<ManagementObject>().First();

        return managementObject["UUID"].ToString();
    }

    private static string GetHostName()
    {
        return Environment.MachineName;
    }

    /// <summary>
    /// 맥 주소 목록을 리턴한다.
    /// </summary>
    /// <returns>루프백, tunnel 인터페이스를 제외한 활성화된 Ethernet, 무선 맥 list </returns>
    /// <remarks>
    /// 1. 루프백은 논리적인 주소이므로, 물리적 주소만 획득한다.
    /// 2. Tunnel 용으로 사용되는 주소는 물리적 주소가 아님.
    /// 3. "Up"은 "net ifconfig출력과 같이" Enabled 상태를 의미한다.
    /// </remarks>
    private static IList<string> GetPhysicalMacAddresses()
    {
        // Only Ethernet and Wi-Fi cards that are currently up are kept, so the list changes when a
        // card is disabled or unplugged. Empty addresses are dropped, and an address shared by
        // several interfaces appears once.
        return NetworkInterface.GetAllNetworkInterfaces()
                               .Where(n => (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) 
                                           && n.OperationalStatus == OperationalStatus.Up)
                               .Select(n => n.GetPhysicalAddress().ToString())
                               .Where(mac => !string.IsNullOrWhiteSpace(mac))
                               .Distinct()
                               .ToList();
    }
}
