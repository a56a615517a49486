/*
 * Gives the base StreamWrapper a new TStream made with its parameterless constructor. Each wrapper
 * instance therefore gets its own stream, shared by the reader and writer it creates.
 */
using System;
using System.IO;

namespace Internals.Streams.Wrappers {
    internal abstract class GenericStreamWrapper< TStream, TStreamReader, TStreamWriter > : StreamWrapper< TStreamReader, TStreamWriter > where TStream : Stream, new() {

        protected GenericStreamWrapper() : base( CreateStream() ) { }

        private static Stream CreateStream() {
            return Activator.CreateInstance< TStream >();
        }

    }
}
