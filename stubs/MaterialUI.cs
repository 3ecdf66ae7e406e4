// Stand-in for the MaterialUI library: three slideshow scripts name its namespace and use nothing
// from it, so it is declared empty. A namespace reaches another assembly only through a type, so it
// holds one internal marker that nothing can use.
namespace MaterialUI
{
    internal static class NamespaceMarker { }
}
