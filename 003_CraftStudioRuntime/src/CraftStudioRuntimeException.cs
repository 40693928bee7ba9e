/*
 * Exception type the runtime throws, carrying only a message string.
 */
using System;

namespace CraftStudioRuntime
{
    class CraftStudioRuntimeException : Exception
    {
        public CraftStudioRuntimeException(string _strMessage)
            : base(_strMessage)
        {
        }
    }
}
