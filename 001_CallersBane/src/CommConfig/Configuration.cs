/*
 * Names the selectable backend hosts, the stable or volatile server types, and the purchase
 * environments, one of which disables purchasing.
 */
namespace CommConfig
{
    public enum Host
    {
        Localhost,
        Amazon,
        Development_Stable,
        Development_Volatile,
        Aron,
        Jon,
        Mans,
        Random_IP_Replace_At_Will,
        Office,
        Amazon_Test,
    }


    public enum ServerType
    {
        Stable,
        Volatile,
    }

    public enum PurchaseEnvironment
    {
        Production,
        Staging,
        Disabled,
    }
}
