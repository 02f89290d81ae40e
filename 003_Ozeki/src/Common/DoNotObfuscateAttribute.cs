using System;

namespace Ozeki
{
    /// <summary>
    /// Marks a type whose names must stay as written (a hint for an obfuscator; it does nothing
    /// at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class DoNotObfuscateAttribute : Attribute
    {
    }
}
