/*
 * Builds a straight steel support from the track point along direction to the first raycast hit,
 * using fields inherited from SupportSteel. The start is shifted by supportOffset, either along
 * the normal or straight down. The build fails when nothing is hit or the drop is under 0.25. On
 * success it places a base decorator at the hit point, extrudes one shape into a rendered mesh and
 * a Support-layer bounding mesh, and adds middle decorators.
 */
using Parkitect.UI;
using UnityEngine;

public class SupportAngledSteel : SupportSteel
{

	protected override bool build()
	{
		var start = origin;
		if (this.supportOffsetOrientation == SupportPartOrientation.NORMAL)
		{
			start += this.normal * this.supportOffset;
		}
		else
		{
			start += Vector3.down * this.supportOffset;
		}

		RaycastHit hit;
		if (Physics.Raycast(new Ray(start, direction), out hit, float.PositiveInfinity, 4096))
		{
			bottom = hit.point;
		}
		else
		{
			return false;
		}

		if (start.y - bottom.y < 0.25f)
		{
			return false;
		}

		transform.position = start;
		foundValidLocation = true;

		GameObject topDecorator = Instantiate(this.supportBaseGO);
		topDecorator.transform.parent = this.instance.transform;
		topDecorator.transform.position = bottom;
		var topDecoratorForward = bottom - start;
		topDecoratorForward.y = 0;
		topDecorator.transform.forward = topDecoratorForward;

		instance.gameObject.AddComponent<MeshRenderer>().sharedMaterial = this.material;
		Extruder shapeExtruder = this.getShapeExtruder();
		shapeExtruder.extrude(start, Vector3.down, Vector3.forward);
		shapeExtruder.extrude(bottom, Vector3.down, Vector3.forward);
		shapeExtruder.transform(instance.transform.worldToLocalMatrix);
		BoundingMesh boundingMesh = instance.AddComponent<BoundingMesh>();
		boundingMesh.setSerializedMonoBehaviour(this.trackSegment);
		boundingMesh.layers = BoundingVolume.Layers.Support;
		boundingMesh.setMesh(shapeExtruder.vertices.ToArray(), shapeExtruder.indizes.ToArray());
		boundingVolumes.Add(boundingMesh);
		Mesh mesh = shapeExtruder.getMesh(Matrix4x4.identity);
		instance.gameObject.AddComponent<MeshFilter>().mesh = mesh;
		generatedMeshes.Add(mesh);

		// Middle decorators go at dist = 0.6 from the bottom, then grow by middleDecoratorSpacings
		// while length - dist exceeds 0.2. Length 2 with spacing 0.5 gives 0.6, 1.1 and 1.6. A
		// spacing of zero or less stops after the first decorator.
		var lengh = (start - this.bottom).magnitude;
		var dist = 0.6f;
		while (lengh - dist > 0.2f)
		{
			var middleDecorator = Instantiate(this.supportMiddleGO);
			middleDecorator.transform.parent = this.instance.transform;
			middleDecorator.transform.position = bottom - direction * dist;
			middleDecorator.transform.up = -direction;
			if (this.middleDecoratorSpacings <= 0)
			{
				break;
			}
			else
			{
				dist += this.middleDecoratorSpacings;
			}
		}
		return true;
	}
}
