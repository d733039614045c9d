using System;

namespace SolviTec.Attributes
{
    /// <summary>
    /// Marks a Preferences property that is not saved to or loaded from the settings file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Preskoci : Attribute
    {
    }
}
