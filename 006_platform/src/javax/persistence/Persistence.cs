/*
 * Declares persistence enums for cascade rules, enum storage, fetch mode, lock mode and temporal
 * kind. Every member carries an explicit number, so values stored as ordinals keep their meaning
 * if members are reordered.
 */
namespace javax.persistence
{
    public enum CascadeType
    {
        ALL = 0,
        PERSIST = 1,
        MERGE = 2,
        REMOVE = 3,
        REFRESH = 4,
        DETACH = 5
    }

    public enum EnumType
    {
        ORDINAL = 0,
        STRING = 1
    }

    public enum FetchType
    {
        LAZY = 0,
        EAGER = 1
    }

    public enum LockModeType
    {
        NONE = 0,
        READ = 1,
        WRITE = 2,
        OPTIMISTIC = 3,
        OPTIMISTIC_FORCE_INCREMENT = 4,
        PESSIMISTIC_READ = 5,
        PESSIMISTIC_WRITE = 6,
        PESSIMISTIC_FORCE_INCREMENT = 7
    }

    public enum TemporalType
    {
        DATE = 0,
        TIME = 1,
        TIMESTAMP = 2
    }
}
