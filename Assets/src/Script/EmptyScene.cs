/*
 * MonoBehaviour whose Start and Update methods do nothing.
 */
using UnityEngine;


public class EmptyScene : MonoBehaviour {

	void Start()
	{
 	}

	void Update()
	{
 	}
}
