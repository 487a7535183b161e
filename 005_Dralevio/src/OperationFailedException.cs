/*
 * Exception carrying a fixed generic failure message and nothing else.
 */
using System;

internal sealed class OperationFailedException : Exception {
    public OperationFailedException() : base( "The operation failed." ) {
    }
}
