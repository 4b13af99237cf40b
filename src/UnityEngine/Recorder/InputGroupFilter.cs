/*
 * Groups a title string with a list of InputFilter entries in one value.
 */
using System.Collections.Generic;

namespace UnityEngine.Recorder;

public struct InputGroupFilter
{
  public string title;
  public List<InputFilter> typesFilter;
}
