/*
 * Keeps trashed messages as a serializable list of message ids, each stamped with the local time
 * at which its entry was created.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dorvoza {
  public class Trash : Serializable {
    [XmlArray("Messages")]
    [XmlArrayItem("Message")]
    public List<TrashedMessage> Messages { get; set; }
    
    public Trash() {
      Messages = new List<TrashedMessage>();
    }
  }

  public class TrashedMessage  {
    [XmlAttribute]
    public string Id { get; set; }
    [XmlAttribute]
    public DateTime TrashedDate { get; set; }

    public TrashedMessage() {
      Id = "";
      // Also applies on deserialization; XmlSerializer then replaces it with the saved attribute.
      TrashedDate = DateTime.Now;
    }
    public TrashedMessage(string id) {
      Id = id;
      TrashedDate = DateTime.Now;
    }
  }
}
