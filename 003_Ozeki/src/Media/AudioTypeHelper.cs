using System.Collections.Generic;

namespace Ozeki.Media
{
  /// <summary>
  /// Helper for intersecting audio type lists.
  /// </summary>
  public class AudioTypeHelper
  {
    /// <summary>
    /// Gets common audio type elements.
    /// </summary>
    /// <param name="list1">List of audion types</param>
    /// <param name="list2">List of audion types</param>
    /// <returns>Returns common element of given lists</returns>
    public static List<AudioType> GetCommonAudioTypes(IEnumerable<AudioType> list1, IEnumerable<AudioType> list2)
    {
      List<AudioType> commonElements = new List<AudioType>();
      // Duplicates multiply: a type present twice in each list is added four times.
      foreach (var number1 in list1)
      {
        foreach (var number2 in list2)
        {
          if (number1 == number2)
          {
            commonElements.Add(number2);
          }
        }
      }

      return commonElements;
    }
  }
}
