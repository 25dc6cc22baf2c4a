/*
 * Response body that streams output by passing the target stream and buffer size to a writer
 * delegate given at construction.
 */
using GenHTTP.Api.Protocol;

namespace QuaveVik.ResponseContent
{
	public class PushStreamContent : IResponseContent
	{
		private readonly Func<Stream, uint, Task> _writer;

		public PushStreamContent(Func<Stream, uint, Task> writer)
		{
			_writer = writer;
		}

		/// <summary>
		/// Length and checksum are both null, so neither is known before the writer runs.
		/// </summary>
		public ulong? Length => null;

		public ValueTask<ulong?> CalculateChecksumAsync() => new ValueTask<ulong?>((ulong?)null);

		public async ValueTask WriteAsync(Stream target, uint bufferSize)
		{
			await _writer(target, bufferSize);
		}
	}
}
