/*
 * Recolours a UI graphic's mesh with a vertical gradient: bottomColor at the lowest vertex and
 * topColor at the highest. Both colours take the graphic's own alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Gradient")]
public class GradientEffect : BaseMeshEffect
{
	private Graphic _graphic;

	public Color32 topColor = Color.white;

	public Color32 bottomColor = Color.black;

	private Graphic GetTargetGraphic()
	{
		if (this._graphic == null)
		{
			this._graphic = base.GetComponent<Graphic>();
		}
		return this._graphic;
	}

	public override void ModifyMesh(VertexHelper helper)
	{
		if (!base.IsActive() || helper.currentVertCount == 0)
		{
			return;
		}
		List<UIVertex> vertices = new List<UIVertex>();
		helper.GetUIVertexStream(vertices);
		// The y range comes from the vertex stream. Each vertex then gets t = (y - minY) / height:
		// with minY -10 and maxY 30, a vertex at y 10 gets t 0.5, an even mix of the two colours.
		float minY = vertices[0].position.y;
		float maxY = vertices[0].position.y;
		for (int i = 1; i < vertices.Count; i++)
		{
			float y = vertices[i].position.y;
			if (y > maxY)
			{
				maxY = y;
			}
			else if (y < minY)
			{
				minY = y;
			}
		}
		float height = maxY - minY;
		UIVertex vertex = default(UIVertex);
		for (int j = 0; j < helper.currentVertCount; j++)
		{
			helper.PopulateUIVertex(ref vertex, j);
			vertex.color = Color32.Lerp(this.OverrideAlpha(this.bottomColor), this.OverrideAlpha(this.topColor), (vertex.position.y - minY) / height);
			helper.SetUIVertex(vertex, j);
		}
	}

	/// <summary>
	/// Replaces the colour's alpha with the target graphic's alpha, so fading the graphic also
	/// fades the gradient. Without a Graphic the colour is returned unchanged.
	/// </summary>
	private Color OverrideAlpha(Color col)
	{
		Graphic targetGraphic = this.GetTargetGraphic();
		if (targetGraphic != null)
		{
			col.a = targetGraphic.color.a;
		}
		return col;
	}
}
