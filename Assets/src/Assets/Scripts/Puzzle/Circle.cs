/*
 * Declares a pooled object type that adds nothing to BMRecycler.
 */
using UnityEngine;

public class Circle : BMRecycler
{
}
