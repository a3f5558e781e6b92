/*
 * Holds a name and a RequestProcessingDelegate, both set once by the constructor and exposed only
 * through read-only properties.
 */
#region Using directives

using System;

#endregion

namespace SLGraphWrapper
{
  internal class RequestHandler
  {
    private String _name;
    private RequestProcessingDelegate _function;

    /// <summary>
    /// Neither argument is checked, so a null name or function is stored and returned as given.
    /// </summary>
    public RequestHandler(String name, RequestProcessingDelegate function)
    {
      _name = name;
      _function = function;
    }

    public String Name
    {
      get { return _name; }
    }

    public RequestProcessingDelegate Function
    {
      get { return _function; }
    }
  }
}
