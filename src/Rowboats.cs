/*
 * A subclass of Paddleboats that adds no members of its own.
 */
using UnityEngine;

public class Rowboats : Paddleboats
{
}
