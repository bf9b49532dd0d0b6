// Stand-in for Spring.NET, which is not served: only ContextRegistry.GetContext(), returning the one root context.
namespace Spring.Context
{
    public interface IApplicationContext { }
}

namespace Spring.Context.Support
{
    public static class ContextRegistry
    {
        private class RootContext : IApplicationContext { }

        private static readonly IApplicationContext s_root = new RootContext();

        public static IApplicationContext GetContext()
        {
            return s_root;
        }
    }
}
