/*
 * Delegate taking a value and a target Type and returning an object.
 */
using System;

namespace TcHmiSrv.Core.Tools.Resolving
{
    public delegate object Converter(object value, Type conversionType);
}
