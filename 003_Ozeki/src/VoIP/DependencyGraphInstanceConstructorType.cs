using Ozeki.Common;

namespace Ozeki.VoIP {
    /// <summary> Handles the constructor of a dependency. </summary>
    public delegate object? DependencyGraphInstanceConstructorType();

    /// <summary> Handles the constructor of a dependency, enabling the implementer to query the container as they initialize this dependency. </summary>
    public delegate object? DependencyGraphInstanceConstructorWithContainerType(DependencyContainer container);
}
