/*
 * Tests the HTTP helpers that split a stream into chunked response bodies, optionally
 * gzip-compressed, and the manager that writes uploaded request bodies into files under a
 * directory. Download tests read messages from ChunkedHttpResponseMessageFactory and check the
 * framing or the decompressed bytes. Upload tests build request Values holding an id, a request
 * line, headers and a body, and pass them to UriBasedFileUploadHttpRequestMessageManager.Write in
 * a fresh temporary directory. They then read back the file the manager wrote. The chunked gzip
 * test feeds the factory's output to the manager one request at a time, so compression and upload
 * are tested together.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using TcHmiSrv.Core;
using TcHmiSrv.Core.Tools.Net.Http;
using TcHmiSrv.Core.Tools.Net.Http.Compression;
using TcHmiSrv.Core.Tools.Net.Http.Factories;
using TcHmiSrv.Core.Tools.Net.Http.Managers;

namespace TcHmiSrvExtNet.Core.Tests;

public class HttpTests
{
    /// <summary>
    /// Reports CanSeek as false, so the factory cannot seek in the stream; the first test expects
    /// chunked transfer encoding for it.
    /// </summary>
    private sealed class UnseekableStream(byte[] bytes) : MemoryStream(bytes)
    {
        public override bool CanSeek => false;
    }

    private static string Text(HttpResponseMessage message) => Encoding.ASCII.GetString(message.Body);

    /// <summary>
    /// Sends the whole body in one PUT and expects 201 Created; the request path ends in up.txt and
    /// the file is read from that name in the temporary directory, which is deleted before the
    /// bytes are returned.
    /// </summary>
    private static byte[] UploadInOneRequest(Value headers, byte[] body)
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        using var manager = new UriBasedFileUploadHttpRequestMessageManager(directory);
        var request = new Value
        {
            { "id", 1L },
            { "request", "PUT /Config/ExtensionData/up.txt HTTP/1.1" },
            { "headers", headers },
            { "body", body },
        };

        var response = manager.Write(new Context(), new HttpRequestMessage(request));

        Assert.Equal(HttpStatusCode.Created, (HttpStatusCode)response.Status);
        var written = File.ReadAllBytes(Path.Combine(directory, "up.txt"));
        Directory.Delete(directory, true);
        return written;
    }

    [Fact]
    public void ChunkedResponse_FramesEachReadAsAChunkAndEndsWithAnEmptyOne()
    {
        using var factory = new ChunkedHttpResponseMessageFactory(new UnseekableStream(Encoding.ASCII.GetBytes("abcdefghij")));
        var next = new Value("next");

        var first = factory.Read(4, next);
        Assert.Equal("chunked", first.Headers.GetFirstValue("Transfer-Encoding"));
        // Each chunk is the hex byte count, CRLF, the data and CRLF: ten bytes read four at a time
        // give 4, 4 and 2.
        Assert.Equal(new[] { "4\r\nabcd\r\n", "4\r\nefgh\r\n", "2\r\nij\r\n" }, new[] { Text(first), Text(factory.Read(4, next)), Text(factory.Read(4, next)) });
        Assert.False(factory.IsCompleted);

        // The fourth read finds the stream empty and returns the zero-length terminating chunk,
        // which completes the factory and carries no next value.
        var last = factory.Read(4, next);
        Assert.Equal("0\r\n\r\n", Text(last));
        Assert.True(factory.IsCompleted);
        Assert.Null(last.Next);
    }

    [Fact]
    public void GZipDownload_EndsWithTheLastBlockAndTrailer()
    {
        var content = Encoding.ASCII.GetBytes("download data");
        using var factory = new ChunkedHttpResponseMessageFactory(new MemoryStream(content), Compressor.GZip);
        var output = new MemoryStream();

        // A single Read must hold the whole gzip stream, final block and trailer included, or
        // decompression would fail or come up short.
        ICSharpCode.SharpZipLib.GZip.GZip.Decompress(new MemoryStream(factory.Read().Body.ToArray()), output, false);
        Assert.Equal(content, output.ToArray());
    }

    [Fact]
    public void GZipChunkedUpload_WritesTheUncompressedFile()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        // "upload data " repeated 500 times is 6000 bytes, so the compressed output is still sent
        // over several reads of up to 1000 bytes.
        var content = Encoding.UTF8.GetBytes(string.Concat(System.Linq.Enumerable.Repeat("upload data ", 500)));
        using var factory = new ChunkedHttpResponseMessageFactory(new MemoryStream(content), Compressor.GZip);
        using var manager = new UriBasedFileUploadHttpRequestMessageManager(directory);
        var context = new Context();
        HttpResponseMessage response = null;

        Assert.Equal("gzip", factory.ContentEncoding);
        while (!factory.IsCompleted)
        {
            var chunk = factory.Read(1000, "next");
            var request = new Value
            {
                { "id", 1L },
                { "request", "PUT /Config/ExtensionData/up.txt HTTP/1.1" },
                { "headers", new Value(new List<Value> { new Value { { "Transfer-Encoding", "chunked" } }, new Value { { "Content-Encoding", "gzip" } } }) },
                { "body", chunk.Body.ToArray() },
            };
            // Every chunk goes in its own PUT with the same context; the manager joins them, and
            // only the response to the last one is checked.
            response = manager.Write(context, new HttpRequestMessage(request));
        }

        Assert.Equal(HttpStatusCode.Created, (HttpStatusCode)response.Status);
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(directory, "up.txt")));
        Directory.Delete(directory, true);
    }

    [Fact]
    public void DeflateUpload_ReadsTheZlibWrappedBody()
    {
        var content = Encoding.ASCII.GetBytes("upload data");
        var body = new MemoryStream();
        // Disposing the DeflaterOutputStream finishes the zlib stream; IsStreamOwner = false keeps
        // body from being closed with it.
        using (var deflater = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(body) { IsStreamOwner = false })
        {
            deflater.Write(content);
        }

        var headers = new Value(new List<Value> { new Value { { "Content-Encoding", "deflate" } } });
        Assert.Equal(content, UploadInOneRequest(headers, body.ToArray()));
    }

    [Fact]
    public void Upload_FindsHeadersWhateverTheirLetterCase()
    {
        var content = Encoding.ASCII.GetBytes("upload data");
        var body = new MemoryStream();
        ICSharpCode.SharpZipLib.GZip.GZip.Compress(new MemoryStream(content), body, false);

        // The lower-case header name must still be matched, or the gzip bytes would be saved as
        // they are.
        var headers = new Value(new List<Value> { new Value { { "content-encoding", "gzip" } } });
        Assert.Equal(content, UploadInOneRequest(headers, body.ToArray()));
    }

    [Fact]
    public void Upload_TakesNullHeadersAsNoHeaders()
    {
        var content = Encoding.ASCII.GetBytes("upload data");

        // An empty Value, which the test name treats as null headers, means no content encoding,
        // so the body is written unchanged.
        Assert.Equal(content, UploadInOneRequest(new Value(), content));
    }
}
