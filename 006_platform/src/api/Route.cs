/*
 * A compiled route. Each {name} in the mount pattern is recorded in order and replaced by a greedy
 * (.+) group. For example, "player/{name}/decks" becomes "player/(.+)/decks", and
 * "player/abc/decks" gives name = "abc". Invoke calls the method statically with the Parameters
 * and returns the result's ToString(). A null result and any exception are wrapped in
 * RuntimeException.
 */
using System;
using java.lang;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;
using api;

namespace api
{
  internal class Route
  {
    private static Regex parameterPattern = new Regex("\\{(.+?)\\}", RegexOptions.IgnoreCase);
    private Regex pattern, wholePattern;
    private string[] paramNames;
    private MethodInfo method;

    internal Route(String pattern, MethodInfo endpoint)
    {
      this.method = endpoint;
      List<String> names = new List<string>();
      foreach (Match m in parameterPattern.Matches(pattern))
      {
        String name = m.Value;
        // This strips the braces, so "{id}" becomes "id".
        names.Add(name.Substring(1, name.Length - 1 - 1));
      }
      paramNames = names.ToArray();
      String regex = parameterPattern.Replace(pattern, "(.+)");
      this.pattern = new Regex(regex, RegexOptions.IgnoreCase);
      // The \A and \z anchors make Matches require the whole path. The unanchored pattern is used
      // only to pull out the groups.
      this.wholePattern = new Regex("\\A(?:" + regex + ")\\z", RegexOptions.IgnoreCase);
    }

    internal String Invoke(String path)
    {
      try
      {
        Parameters parameters = new Parameters();
        // Greedy groups split "internal/a/b/c" into profile1 "a/b" and profile2 "c".
        Match match = pattern.Match(path);
        if (match.Success) {
          for (int i = 0; i < paramNames.Length; i++) {
            // Group 0 is the whole match, so the named values start at group 1.
            parameters.Put(paramNames[i], match.Groups[1 + i].Value);
          }
        }
        Object r;
        try {
          // The target is null, so only static methods taking a single Parameters argument can be
          // called.
          r = method.Invoke(null, new Object[] { parameters });
        } catch (TargetInvocationException ite) {
          // Replaces the reflection wrapper so that the handler's own exception becomes the cause.
          throw new java.lang.reflect.InvocationTargetException(ite.InnerException);
        }
        if (r == null) {
          throw new NullPointerException();
        }
        return r.ToString();
      }
      catch (System.Exception e)
      {
        throw new RuntimeException(e);
      }
    }

    internal bool Matches(String path) {
        return wholePattern.IsMatch(path);
    }
  }
}
