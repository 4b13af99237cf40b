/*
 * Lets a saved object be advertised by name, customized by default.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public interface IAdvertisable : ISerialized
{
    string getAdvertisedObjectName(bool customizedName = true);
}
