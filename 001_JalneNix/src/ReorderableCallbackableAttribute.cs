/*
 * Subclass of ReorderableAttribute that adds no members of its own.
 */
using Malee.List;
using UnityEngine;

public class ReorderableCallbackableAttribute : ReorderableAttribute
{
}
