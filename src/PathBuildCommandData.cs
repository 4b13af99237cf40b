/*
 * Command data for building paths: style id, colors and a tunnel flag.
 */
using UnityEngine;
using ProtoBuf;
using System;

[Serializable]
[CommandData]
public struct PathBuildCommandData
{
	public string pathStyleID;
	public Color[] colors;
	public bool alwaysUseTunnels;
}
