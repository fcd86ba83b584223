/*
 * Holds the camera-search options that XmlSerializer persists: which stream kinds to look for,
 * which network adapter to use, credentials, and an optional address and port. The password is
 * stored encrypted through StringCipher. Address and port are kept parsed and are exposed as
 * strings, with invalid input reduced to an empty string. The adapter list is read from
 * NetworkAdapterInfo when the object is built.
 */
using System;
using System.Xml.Serialization;
using System.Net;

using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using WPF = System.Windows.Controls;

namespace Dorvoza {
  public class SearchCondition : Serializable {
    public bool FindH264 { get; set; }
    public bool FindONVIF { get; set; }
    public bool FindMJPG { get; set; }
    public bool FindUSB { get; set; }
    public int NetworkAdapterIndex { get; set; }
    [XmlIgnore]
    public ObservableCollection<NetworkAdapter> AdapterData = new ObservableCollection<NetworkAdapter>();
    public string NetworkAdapter {
      get {
        // With no adapter selected there is no name.
        var adapter = SelectedAdapter;
        return (adapter == null) ? "" : adapter.ToString();
      }
      set {
        // 使用しないので、シリアライズの時に出力不要
        // see https://www.ipentec.com/document/csharp-not-serialize-field
      }
    }
    [XmlIgnore]
    public NetworkAdapter SelectedAdapter {
      get {
        // An index outside AdapterData, e.g. of an adapter since removed, selects none.
        if (NetworkAdapterIndex < 0 || NetworkAdapterIndex >= AdapterData.Count) return null;
        return AdapterData[NetworkAdapterIndex];
      }
    }

    public string User { get; set; }
    [XmlIgnore]
    public string Password { get; set; }
    [XmlElement("Password")]
    public string SecurPassword {
      get {
        // An empty password is written as it is; only a non-empty one is encrypted. On read, the
        // setter applies the same rule in reverse.
        if (Password.Length <= 0) return Password;
        return StringCipher.Encrypt(Password);
      }
      set {
        Password = (value.Length > 0) ? StringCipher.Decrypt(value) : value;
      }
    }

    private System.Net.IPAddress m_IPAddr;
    public string IPAddress {
      get {
        if (m_IPAddr == null) return "";
        return m_IPAddr.ToString();
      }
      // Text that does not parse as an address leaves the field null, so the getter returns "" and
      // the bad input is lost.
      set {
        try {
          m_IPAddr = System.Net.IPAddress.Parse(value);
        }
        catch(Exception) {
          m_IPAddr = null;
        }
      }
    }

    private int m_Port;
    public string Port {
      get {
        // The accepted range is 1 to 65535; 0 means unset.
        if (m_Port <= 0 || m_Port > 65535) return "";
        return m_Port.ToString();
      }
      // Empty, non-numeric or out-of-range text all store 0. Example: "70000" parses, fails the
      // range check and becomes 0, so Port reads back as "".
      set {
        try {
          if (value.Length > 0) {
            m_Port = int.Parse(value);
            if (m_Port <= 0 || m_Port > 65535) m_Port = 0;
          }
          else {
            m_Port = 0;
          }
        }
        catch (Exception) {
          m_Port = 0;
        }
      }
    }
    [XmlIgnore]
    public int PortNumber { get { return m_Port; } }

    public SearchCondition() {
      FindH264 = false;
      FindONVIF = true;
      FindMJPG = false;
      FindUSB = false;
      NetworkAdapterIndex = -1;
      NetworkAdapter = "";
      User = "";
      Password = "";
      IPAddress = "";
      Port = "";

      // The first adapter is selected by default. XmlSerializer runs this constructor before it
      // assigns properties, so a saved NetworkAdapterIndex replaces that 0.
      foreach(var nic in NetworkAdapterInfo.Adapters) {
        AdapterData.Add(nic);
      }
      if (AdapterData.Count > 0) {
        NetworkAdapterIndex = 0;
        NetworkAdapter = AdapterData[0].ToString();
      }
    }
  }
}
