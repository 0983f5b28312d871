/*
 * Declares the error handler used by ICameraDriver.ErrorEvent, which identifies the source by a
 * Guid instead of an object sender and receives an ErrorArg.
 */
using System;

namespace Brarovo.VideoUtils
{
    public delegate void ErrorEventHandler(Guid senderId, ErrorArg e);
}
