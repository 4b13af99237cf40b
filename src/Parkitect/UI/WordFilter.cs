/*
 * Holds one filter string and has no behaviour of its own.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class WordFilter 
    {
    	public string filterString;
    }
}
