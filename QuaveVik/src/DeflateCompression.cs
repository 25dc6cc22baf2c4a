/*
 * Compresses response bodies with raw deflate. Compress wraps the content so its bytes pass
 * through a DeflateStream at the requested level.
 */
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;

using GenHTTP.Modules.Compression.Providers;

using System.IO.Compression;

namespace QuaveVik
{

    public class DeflateCompression : ICompressionAlgorithm
    {

        public string Name => "deflate";

        /// <summary>
        /// Reported to the server's compression setup as a low-priority algorithm.
        /// </summary>
        public Priority Priority => Priority.Low;

        public IResponseContent Compress(IResponseContent content, CompressionLevel level)
        {
            return new CompressedResponseContent(content, target => new DeflateStream(target, level));
        }

    }

}
