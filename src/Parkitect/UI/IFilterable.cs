/*
 * Contract for objects that take a WordFilter through their filter method.
 */
namespace Parkitect.UI;

public interface IFilterable
{
  void filter(WordFilter filter);
}
