using System;

namespace Brarovo.Framework.Common
{
    /// <summary>
    /// Error raised by Brarovo libraries with a message meant for the user.
    /// </summary>
    [Serializable]
    public class BrarovoException : Exception
    {
        public BrarovoException(string message) : base(message)
        {
        }
    }
}
