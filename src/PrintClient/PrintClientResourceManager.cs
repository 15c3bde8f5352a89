/*
 * Holds one static ResourceManager, built from the PrintClient type, from which callers look up
 * localized error strings by key.
 */
using System.Resources;

namespace PrintClient
{
  public class PrintClientResourceManager
  {
    private static ResourceManager resources = new ResourceManager( typeof(PrintClient) );

    public static ResourceManager getResources()
    {
      return resources;
    }
  }
}
