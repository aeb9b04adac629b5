/*
 * Exception type that carries only a message, passed unchanged to Exception.
 */
using System;

public class AspenPlusCxsException : Exception
  {
    public AspenPlusCxsException(string message) : base(message)
    {
    }
  }
