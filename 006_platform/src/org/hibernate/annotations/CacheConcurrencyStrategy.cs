/*
 * Five cache concurrency choices with implicit values from NONE = 0 through TRANSACTIONAL = 4.
 */
namespace org.hibernate.annotations {
	public enum CacheConcurrencyStrategy {
		NONE,
		READ_ONLY,
		NONSTRICT_READ_WRITE,
		READ_WRITE,
		TRANSACTIONAL,
	}
}
