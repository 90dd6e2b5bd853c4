/*
 * Hash input text encodings, with UTF8 as the default value.
 */
using System.Runtime.CompilerServices;

namespace PeldaTo
{
    public enum JenkHashInputEncoding
    {
        UTF8,
        ASCII
    }
}
