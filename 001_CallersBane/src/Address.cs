/// <summary>
/// Postal address record with a shallow copy and an emptiness test.
/// </summary>
public class Address {
    public string firstName;
    public string lastName;
    public string street;
    public string extra;
    public string postalCode;
    public string city;
    public string state;
    public string countryCode;

    public Address Clone() {
        return base.MemberwiseClone() as Address;
    }
    public bool IsEmpty() {
        // Only firstName is checked, so an address with other fields set but no first name counts
        // as empty.
        return firstName == null;
    }
}
