/*
 * Holds the values captured from a path by name, for endpoint methods to read. GetLong parses the
 * stored string as a long.
 */
using System;
using java.lang;
using java.util;

namespace api
{
  public class Parameters
  {
    private JavaHashMap<String, String> data = new JavaHashMap<String, String>();

    public String Get(String key) {
      return data.Get(key);
    }

    public long GetLong(String key) {
      return JavaNumbers.ParseLong(data.Get(key));
    }

    internal void Put(String key, String value) {
      data.Put(key, value);
    }
  }

}
