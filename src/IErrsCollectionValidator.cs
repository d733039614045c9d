/*
 * Contract for objects that report validity together with collected error messages.
 */
using System.Collections.Generic;

namespace SolviTec
{
    public interface IErrsCollectionValidator
    {
        bool isValid { get; }
        ICollection<string> Errors { get; }
    }
}
