/*
 * Integer arithmetic on Orientation values taken as quarter turns: conversion to degrees and unit
 * vectors, opposites, and turn differences, all wrapped modulo the number of Orientation values.
 */
using System;
using UnityEngine;

public static class OrientationExtensions {
	private static int totalTurns = System.Enum.GetValues(typeof(Orientation)).Length;
	
	/// <summary>
	/// Indexed by the orientation's integer value, so values 0–3 map to forward, right, back and
	/// left.
	/// </summary>
	private static Vector3[] vectors = new Vector3[] {Vector3.forward, Vector3.right, Vector3.back, Vector3.left};
	
	/// <summary>
	/// Casts the turn to an Orientation and adds it as a step count.
	/// </summary>
	public static Orientation ThenTurn(this Orientation orientation, TurnOrLaneOrientation turn) {
		return orientation.ToGlobalGiven((Orientation)turn);
	}
	
	public static int ToDegrees(this Orientation orientation) {
		return 90 * (int)orientation;
	}
	
	public static Orientation Opposite(this Orientation orientation) {
		// Half of totalTurns, which is 2 steps with four values, as the vector table indexes.
		Orientation opp = orientation.ApplyDifference(totalTurns / 2);
		return opp;
	}
	
	public static Vector3 AsUnitVector(this Orientation orientation) {
		return vectors[(int)orientation];
	}

	public static int Difference(this Orientation start, Orientation destination) {
		// Adding totalTurns keeps the result non-negative. For example, with four values, from 3
		// to 1 gives (4+1−3)%4 = 2.
		int diff = (totalTurns + (int)destination - (int)start) % totalTurns;
		return diff;
	}
	
	/// <summary>
	/// Expects a non-negative difference, such as one from Difference. The C# % operator keeps the
	/// sign of the left operand, so a large negative sum would not wrap.
	/// </summary>
	public static Orientation ApplyDifference(this Orientation orientation, int difference) {
		difference += (int)orientation;
		Orientation ret = (Orientation)(difference % totalTurns);
		return ret;
	}
	
	public static Orientation ToGlobalGiven(this Orientation orientation, Orientation initialOrientation) {
		int join = (int)initialOrientation + (int)orientation;
		Orientation ret = (Orientation)(join % totalTurns);
		return ret;
	}

}
