/*
 * Carries an error text and the action to take on it, both set once in the constructor; as a
 * MarshalByRefObject it crosses application domain boundaries by reference rather than as a copy.
 */
using System;
using Brarovo.Framework.Common;

namespace Brarovo.VideoUtils
{
    // HACK: don't work without MarshalByRefObject!
    public class ErrorArg : MarshalByRefObject
    {
        public enum ErrorActionEnum
        {
            Nothing,
            RestartDriver,
            FatalError,
            WaitForRestartDriver
        }

        public String Description { get; private set; }
        public ErrorActionEnum ErrorAction { get; private set; }

        public ErrorArg(String description, ErrorActionEnum errorAction)
        {
            this.Description = description;
            this.ErrorAction = errorAction;
        }
    }
}
