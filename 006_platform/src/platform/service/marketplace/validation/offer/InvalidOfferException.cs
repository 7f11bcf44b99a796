/*
 * Thrown by MarketplaceOfferCreator with the first failing offer check's message.
 */
using System;

namespace platform.service.marketplace.validation.offer
{
	public class InvalidOfferException : Exception
	{
		public InvalidOfferException(string message)
			: base(message) { }
	}
}
