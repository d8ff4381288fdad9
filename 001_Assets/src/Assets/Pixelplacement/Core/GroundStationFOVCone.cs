using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a solid and a wireframe mesh of an azimuth/elevation sector of a sphere, centred on this
/// object's origin.
/// </summary>
public class GroundStationFOVCone : MonoBehaviour
{
	/// <summary>
	/// Expects child 0 and child 1 to each carry a MeshFilter; the solid mesh goes to the first,
	/// the wireframe to the second. Angles are in degrees.
	/// </summary>
	public void Initialize(double azMin = 0, double azMax = 360, double elMin = 0, double elMax = 90, float range = 1.0f)
	{
		Mesh solidCone = GenerateShellSegment(azMin, azMax, elMin, elMax, range);
		Mesh wireframeCone = GenerateShellSegmentWireframe(azMin, azMax, elMin, elMax, range);

		transform.GetChild(0).GetComponent<MeshFilter>().mesh = solidCone;
		transform.GetChild(1).GetComponent<MeshFilter>().mesh = wireframeCone;
	}

	private Mesh GenerateShellSegment(double azMin, double azMax, double elMin, double elMax, double range)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<int> indices = new List<int>();

		// Calculate "quit" range & cone for each section up to the given range, like bands of cones on top of each other
		int numRangeSegments = Mathf.Clamp((int)Math.Ceiling(range / 10), 1, 3);
		// One shell per 10 units of range, clamped to 1..3: range 1 gives one shell at 1, range 25
		// gives three shells at 8.33, 16.67 and 25.
		double rangeSegmentLength = range / numRangeSegments;
		for (int i = 1; i <= numRangeSegments; i++)
		{
			GenerateShellSegmentForRange(vertices, indices, azMin, azMax, elMin, elMax, i * rangeSegmentLength);
		}

		// Calculate sides
		GenerateShellSegmentSide(vertices, indices, azMin, azMax, elMin, elMin, range);
		// Together with the elMin fan above, this closes both elevation ends across the full
		// azimuth sweep at the outer range.
		GenerateShellSegmentSide(vertices, indices, azMin, azMax, elMax, elMax, range);

		// Generate second side if the azMin/azMax arentt equal
		if (Math.Abs(azMax - azMin) % 360 > double.Epsilon)
		{
			// A span that is a multiple of 360 degrees, including zero, has no open azimuth edge,
			// so only then are these walls skipped.
			GenerateShellSegmentSide(vertices, indices, azMin, azMin, elMin, elMax, range);
			GenerateShellSegmentSide(vertices, indices, azMax, azMax, elMin, elMax, range);
		}

		// Generate UV & Color
		Vector2[] uvs = new Vector2[vertices.Count];
		Color[] colors = new Color[vertices.Count];
		uvs[0] = Vector2.zero;
		colors[0] = Color.green;
		for (int i = 1; i < vertices.Count; i++)
		{
			uvs[i] = Vector2.right;
			colors[i] = Color.green;
		}

		// Return mesh
		Mesh mesh = new Mesh
		{
			name = "ShellSegment",
			vertices = vertices.ToArray()
		};
		mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
		mesh.SetUVs(0, uvs);
		mesh.colors = colors;

		return mesh;
	}

	private void GenerateShellSegmentSide(List<Vector3> vertices, List<int> indices, double azMin, double azMax, double elMin, double elMax, double range)
	{
		var (azSweepArcStep, azSweepNumSteps) = CalculateArcStepAndCount(azMin, azMax);
		var (elSweepArcStep, elSweepNumSteps) = CalculateArcStepAndCount(elMin, elMax);

		// Center vertex is always 0 (assuming mesh is generated centered at the origin)
		int firstBaseVertIndex = vertices.Count;
		vertices.Add(Vector3.zero);

		// Generate vertices going along one side of the range
		for (int i = 0, numSweepSteps = Mathf.Max(azSweepNumSteps, elSweepNumSteps); i <= numSweepSteps; i++)
		{
			// Callers fix either azimuth or elevation; the fixed one gives step 0 and count 1, so
			// the shared counter follows the varying sweep.
			vertices.Add(GenerateVecFromAzEl((float)(azMin + azSweepArcStep * i), (float)(elMin + elSweepArcStep * i)) * (float)range);
			// Perimeter point i sits at firstBaseVertIndex + i + 1, so each triangle joins the
			// centre, the point before it and point i.
			indices.Add(firstBaseVertIndex);
			indices.Add(firstBaseVertIndex + i);
			indices.Add(firstBaseVertIndex + i + 1);
		}
	}

	private void GenerateShellSegmentForRange(List<Vector3> vertices, List<int> indices, double azMin, double azMax, double elMin, double elMax, double range)
	{
		var (azSweepArcStep, azSweepNumSteps) = CalculateArcStepAndCount(azMin, azMax);
		var (elSweepArcStep, elSweepNumSteps) = CalculateArcStepAndCount(elMin, elMax);

		// Generate vertices going along one side of the range
		int baseVertexIndex = vertices.Count;
		// Row-major grid with one row per elevation step and one column per azimuth step,
		// including both end points.
		for (int i = 0; i <= elSweepNumSteps; i++)
		{
			for (int j = 0; j <= azSweepNumSteps; j++)
			{
				vertices.Add(GenerateVecFromAzEl((float)azMin + azSweepArcStep * j,
												 (float)elMin + elSweepArcStep * i) * (float)range);
			}
		}

		// Generate triangles, automatically fix the winding so that it's correct. 
		// This is dependent on the base vertex being the top left corner of the shell segment
		for (int y = 0; y < elSweepNumSteps; y++)
		{
			for (int x = 0; x < azSweepNumSteps; x++)
			{
				// Row stride is azSweepNumSteps + 1; offsetting by baseVertexIndex keeps each
				// range shell addressing only its own grid.
				var v0 = baseVertexIndex + (y * (azSweepNumSteps + 1)) + x;
				var v1 = baseVertexIndex + (y * (azSweepNumSteps + 1)) + x + 1;
				var v2 = baseVertexIndex + ((y + 1) * (azSweepNumSteps + 1)) + x;
				var v3 = baseVertexIndex + ((y + 1) * (azSweepNumSteps + 1)) + x + 1;
				indices.Add(v0);
				indices.Add(v2);
				indices.Add(v3); // Bottom Left Tri
				indices.Add(v0);
				indices.Add(v3);
				indices.Add(v1); // Top Right Tri
			}
		}
	}

	private (float azSweepArcStep, int azSweepNumSteps) CalculateArcStepAndCount(double min, double max)
	{
		// This should give an azSweepArcStep of around 4, however we may loop over the 360/0 degrees boundary, so we choose a positive sweep step per side
		double azSweep = max - min;
		// At least one step, so a zero span still yields two end points. A 90 degree sweep gives
		// 22 steps of about 4.09; a 3 degree sweep gives one step of 3.
		int azSweepNumSteps = Mathf.Max((int)(azSweep / 4), 1);
		var azSweepArcStep = (float)azSweep / azSweepNumSteps;

		return (azSweepArcStep, azSweepNumSteps);
	}

	private Vector3 GenerateVecFromAzEl(float azimuthInDegrees, float elevationInDegrees)
	{
		// Azimuth 0 points along +Z and 90 along +X, turning about the up axis.
		Vector3 vec3 = Quaternion.AngleAxis(azimuthInDegrees, Vector3.up) * Vector3.forward;
		// vec3 is horizontal here, so this axis is never zero; its direction makes positive
		// elevation tilt towards +Y, reaching straight up at 90.
		Vector3 rotationAxisRight = Vector3.Cross(vec3, Vector3.up);
		vec3 = Quaternion.AngleAxis(elevationInDegrees, rotationAxisRight) * vec3;

		return vec3.normalized;
	}

	private Mesh GenerateShellSegmentWireframe(double azMin, double azMax, double elMin, double elMax, double range)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<int> indices = new List<int>();

		// Calculate "quit" range & cone for each section up to the given range, like bands of cones on top of each other
		int numRangeSegments = Mathf.Clamp((int)Math.Ceiling(range / 10), 1, 3);
		double rangeSegmentLength = range / numRangeSegments;
		for (int i = 1; i <= numRangeSegments; i++)
		{
			GenerateShellSegmentWireframeForRange(vertices, indices, azMin, azMax, elMin, elMax, i * rangeSegmentLength);
		}

		// Connect lines even if we're not doing sides, so we have a nice flat connecting line
		if (Math.Abs(azMax - azMin) % 360 > double.Epsilon)
		{
			// Four spokes from the origin to the outer corners, drawn once at the full range.
			int baseIndex = vertices.Count;
			vertices.Add(Vector3.zero);
			vertices.Add(GenerateVecFromAzEl((float)azMin, (float)elMin) * (float)range);
			vertices.Add(GenerateVecFromAzEl((float)azMin, (float)elMax) * (float)range);
			vertices.Add(GenerateVecFromAzEl((float)azMax, (float)elMin) * (float)range);
			vertices.Add(GenerateVecFromAzEl((float)azMax, (float)elMax) * (float)range);
			indices.Add(baseIndex + 0);
			indices.Add(baseIndex + 1);
			indices.Add(baseIndex + 0);
			indices.Add(baseIndex + 2);
			indices.Add(baseIndex + 0);
			indices.Add(baseIndex + 3);
			indices.Add(baseIndex + 0);
			indices.Add(baseIndex + 4);
		}

		Mesh mesh = new Mesh
		{
			name = "ShellSegmentWireframe",
			vertices = vertices.ToArray()
		};
		// Lines topology reads indices in pairs, one segment per pair.
		mesh.SetIndices(indices, MeshTopology.Lines, 0, calculateBounds: true, baseVertex: 0);

		// Also set the colours of the lines
		Color[] colors = new Color[vertices.Count];
		for (int i = 0; i < vertices.Count; i++)
		{
			colors[i] = Color.green;
		}
		mesh.colors = colors;

		return mesh;
	}

	private void GenerateShellSegmentWireframeForRange(List<Vector3> vertices, List<int> indices, double azMin, double azMax, double elMin, double elMax, double range)
	{
		// Reversed bounds add nothing for this range shell; the solid mesh does no such check.
		if (azMin > azMax)
		{
			print("azMin value can't be greater than azMax");
			return;
		}
		if (elMin > elMax)
		{
			print("elMin value can't be greater than elMax");
			return;
		}

		var (azSweepArcStep, azSweepNumSteps) = CalculateArcStepAndCount(azMin, azMax);
		var (elSweepArcStep, elSweepNumSteps) = CalculateArcStepAndCount(elMin, elMax);

		// Generate lines for the top and bottom of the shell
		GenerateLinePoints(vertices, indices, azSweepNumSteps, (int index) => GenerateVecFromAzEl((float)azMin + azSweepArcStep * index, (float)elMin) * (float)range);
		GenerateLinePoints(vertices, indices, azSweepNumSteps, (int index) => GenerateVecFromAzEl((float)azMin + azSweepArcStep * index, (float)elMax) * (float)range);
		if (Math.Abs(azMax - azMin) % 360 > double.Epsilon)
		{
			GenerateLinePoints(vertices, indices, elSweepNumSteps, (int index) => GenerateVecFromAzEl((float)azMin, (float)elMin + elSweepArcStep * index) * (float)range);
			GenerateLinePoints(vertices, indices, elSweepNumSteps, (int index) => GenerateVecFromAzEl((float)azMax, (float)elMin + elSweepArcStep * index) * (float)range);
		}
	}

	private void GenerateLinePoints(List<Vector3> vertices, List<int> indices, int numPoints, Func<int, Vector3> vecGenFunc)
	{
		// Adds numPoints + 1 vertices joined by numPoints segments.
		int baseIndex = vertices.Count;
		for (int i = 0; i <= numPoints; i++)
		{
			vertices.Add(vecGenFunc(i));
			if (i < numPoints)	// one less line segment than the number of vertices!
			{
				indices.Add(baseIndex + i);
				indices.Add(baseIndex + i + 1);
			}
		}
	}
}
