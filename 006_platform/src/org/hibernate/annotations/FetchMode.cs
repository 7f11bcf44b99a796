/*
 * Three fetch choices with implicit values SELECT = 0, JOIN = 1 and SUBSELECT = 2.
 */
namespace org.hibernate.annotations {

	public enum FetchMode {
		SELECT,
		JOIN,
		SUBSELECT,
	}
}
