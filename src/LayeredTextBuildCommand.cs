/*
 * Carries what is needed to build a layered text object. That is a reference name, the text, a
 * font index, a size and colors, plus placement as a position, Euler angles and a ghost velocity.
 * The build is handed to the LayeredTextBuilderImplementation that
 * instantiateBuilderImplementation returns.
 */
using System;
using UnityEngine;


[Serializable]
public class LayeredTextBuildCommand : AbstractBuildCommand<LayeredTextBuildCommand.Data>
{

    [Serializable, CommandData]
    public struct Data
    {
        public string referenceName;
        public float size;
        public string text;
        public int fontIndex;
        public Color[] colors;

        public Vector3 position;
        public Vector3 eulerAngles;
        public Vector3 ghostVelocity;
    }

    public LayeredTextBuildCommand()
    {
    }

    public LayeredTextBuildCommand(string referenceName, Vector3 position, Vector3 eulerAngles, Vector3 ghostVelocity, float size, Color[] colors, string text, int fontIndex)
    {
        this.data = new LayeredTextBuildCommand.Data
        {
	        referenceName = referenceName,
	        position = position,
	        eulerAngles = eulerAngles,
	        ghostVelocity = ghostVelocity,
	        size = size,
	        colors = colors,
	        text = text,
	        fontIndex = fontIndex
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation()
    {
        return new LayeredTextBuilderImplementation();
    }

    /// <summary>
    /// Appends the reference name in parentheses, e.g. the base text followed by "(name)".
    /// </summary>
    public override string ToString()
    {
        return base.ToString() + "(" + this.data.referenceName + ")";
    }
}
