/*
 * Routes API paths to handler methods. At type load it finds every declared method carrying
 * [Mount] in the types of api.handler, whether static, instance, public or not. Each becomes a
 * Route, kept in discovery order. Handle takes the first route whose pattern matches the whole
 * path, so the order matters when patterns overlap.
 */
using System;
using System.Collections.Generic;
using api;
using api.handler;
using java.lang;
using platform.util;

namespace api {
public abstract class ApiController
{

  private static List<Route> routes;

  static ApiController() {
    UpdateRoutes();
  }

  public static String Handle(String path) {
    return FindRoute(path).Invoke(path);
  }

  private static void UpdateRoutes() {
    try {
      List<Route> newRoutes = new List<Route>();
      foreach (Type c in ReflectionUtil.GetClasses("api.handler")) {
        foreach (System.Reflection.MethodInfo m in c.GetMethods(System.Reflection.BindingFlags.DeclaredOnly |
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static |
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)) {
          // Inherited attributes are not considered, because the last argument is false.
          Mount mount = (Mount) Attribute.GetCustomAttribute(m, typeof(Mount), false);
          if (mount != null) {
            String pattern = mount.Value();
            newRoutes.Add(new Route(pattern, m));
          }
        }
      }
      // The list is swapped in only after it is fully built. A failure is wrapped in
      // SystemException.
      ApiController.routes = newRoutes;
    } catch (System.Exception e) {
      throw new platform.util.SystemException("Failed to configure routes: ", e);
    }
  }

  private static Route FindRoute(String path) {
    foreach (Route route in routes) {
      if (route.Matches(path)) {
        return route;
      }
    }
    // Thrown when no pattern matches the whole path.
    throw new System.NotSupportedException("No mathing route found for: " + path);
  }
}

}
