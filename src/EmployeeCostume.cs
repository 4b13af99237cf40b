/*
 * A creatable asset describing an employee costume: animations, male and female body parts,
 * default custom colours and display strings. extractString yields the costume name and the guest
 * thought text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class EmployeeCostume : ReferenceableScriptableObject, IExtractString
{
    public string costumeName;

    public Sprite customeSprite;

    public string costumeSpriteName;

    public RuntimeAnimatorController animatorController;

    public MeshAnimationCollection meshAnimations;

    public BodyPartsContainer bodyPartsMale;

    public BodyPartsContainer bodyPartsFemale;

    /// <summary>
    /// Default colours; Employee.updateCustomColors writes them from slot 2 on unless the park
    /// holds an override for this costume.
    /// </summary>
    public Color[] customColors;

    public string guestThoughtAboutCostume;

    public IEnumerable<object> extractString()
    {
        yield return costumeName;
        yield return guestThoughtAboutCostume;
    }
}
