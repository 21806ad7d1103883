/*
 * Exception subclass whose constructor stores the given message in a private field.
 */
using System;

public class IAPException : Exception
{
    public IAPException(string message)
    {
        this.message = message;
    }


    private string message;

}
