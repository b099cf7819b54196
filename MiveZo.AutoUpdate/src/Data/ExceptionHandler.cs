/*
 * Delegate type for callbacks that receive an exception object.
 */
using System;

namespace MiveZo.Data
{
    public delegate void ExceptionHandler(Exception ex);
}
