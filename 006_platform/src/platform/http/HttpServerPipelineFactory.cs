/*
 * Supplies a new HttpServerHandler per channel and the 100000 maximum content length used when
 * binding.
 */
using io.netty.handler.codec.http;

namespace platform.http {
	public class HttpServerPipelineFactory {
		public const int MaxContentLength = 100000;

		public static IHttpHandler InitChannel() => new HttpServerHandler();
	}
}
