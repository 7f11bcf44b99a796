/*
 * Base for outgoing update messages. Subclasses write their values in Fields. ToWire then adds any
 * alerts and the message name (the runtime class name, e.g. "CardInfo"), and drops every key whose
 * value is null.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public abstract class Update : Message
  {
    /// <summary>
    /// Stays null until the first AddAlert, so messages without alerts send no "alerts" key.
    /// </summary>
    public List<string> Alerts;

    protected abstract void Fields(Dictionary<string, object> o);

    public void AddAlert(string alert)
    {
      if (Alerts == null)
      {
        Alerts = new List<string>();
      }
      Alerts.Add(alert);
    }

    public string MessageName
    {
      get { return GetType().Name; }
    }

    public Dictionary<string, object> ToWire()
    {
      Dictionary<string, object> o = new Dictionary<string, object>();
      Fields(o);
      if (Alerts != null)
      {
        o["alerts"] = Alerts.ConvertAll<object>(a => a);
      }
      o["msg"] = MessageName;
      // Keys are gathered first because removing from a Dictionary while enumerating it throws.
      List<string> nulls = new List<string>();
      foreach (KeyValuePair<string, object> kv in o)
      {
        if (kv.Value == null)
        {
          nulls.Add(kv.Key);
        }
      }
      foreach (string k in nulls)
      {
        o.Remove(k);
      }
      return o;
    }
  }
}
