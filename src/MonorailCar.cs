/*
 * Stretches a flexible accordion from each monorail car's front connector to the back connector of
 * the car before it in the train, and hides it when the gap is too large.
 */
using UnityEngine;

public class MonorailCar : Car
{
    public bool hasAccordion = true;

    [OnlyVisibleIf("hasAccordion",true)]
    public MonorailAccordion accordionGO;

    public Transform jointConnectorFront;
    public Transform jointConnectorBack;

    MonorailAccordion accordion;

    protected override void Awake()
    {
        base.Awake();

        // Each car owns one accordion instance parented to its front connector, so the accordion's
        // root follows this car.
        if (hasAccordion)
        {
            accordion = (MonorailAccordion) Instantiate(accordionGO);
            accordion.transform.parent = jointConnectorFront;
            accordion.transform.localPosition = Vector3.zero;
            accordion.transform.localRotation = Quaternion.identity;
        }
    }

    public override void repositionInWorld()
    {
        base.repositionInWorld();

        // The bounds check skips carNumber 0 and any number outside the list, leaving that car's
        // accordion unstretched.
        if (hasAccordion && carNumber-1 >= 0 && carNumber - 1 < train.cars.Count)
        {
            var otherCar = train.cars[carNumber - 1] as MonorailCar;

            if (otherCar != null && otherCar.jointConnectorBack != null)
            {
                accordion.endBone.transform.position = otherCar.jointConnectorBack.position;
                accordion.endBone.transform.forward = otherCar.transform.forward;

                var sqrdis = (accordion.endBone.transform.position - accordion.transform.position).sqrMagnitude;

                // The squared distance is compared with 2 squared, so the accordion hides beyond 2
                // units and reappears once the gap is within 2.
                if (sqrdis > Mathf.Pow(2,2))
                {
                    accordion.gameObject.SetActive(false);
                }
                else if (!accordion.gameObject.activeSelf)
                {
                    accordion.gameObject.SetActive(true);
                }
            }
        }
    }
}
