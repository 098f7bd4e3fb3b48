/*
 * Declares a contract for types that can produce a deep copy of themselves and compare themselves
 * by value.
 */
namespace JALDETIX.Win.Common
{
	public interface IDeepCopyable<T>
	{
		T DeepCopy();
		bool EqualsValue(T target);
	}
}
