namespace CallersBane.Client.Expansion.RememberMe
{
	/// <summary>Where a remembered login is kept.</summary>
	public interface IRememberedLoginStore
	{
		RememberedLogin Load();
		void Save(RememberedLogin login);
		void Clear();
	}
}
