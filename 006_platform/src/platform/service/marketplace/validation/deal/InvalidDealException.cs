/*
 * Thrown by MarketplaceDealMaker with the first failing deal check's message.
 */
using System;

namespace platform.service.marketplace.validation.deal
{
	public class InvalidDealException : Exception
	{
		public InvalidDealException(string message)
			: base(message) { }
	}
}
