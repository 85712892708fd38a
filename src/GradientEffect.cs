using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Recolours the mesh vertically, with bottomColor at the lowest vertex and topColor at the
/// highest, while keeping the graphic's own alpha.
/// </summary>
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
		List<UIVertex> list = new List<UIVertex>();
		helper.GetUIVertexStream(list);
		float num = list[0].position.y;
		float num2 = list[0].position.y;
		// Finds the lowest and highest y across all vertices.
		for (int i = 1; i < list.Count; i++)
		{
			float y = list[i].position.y;
			if (y > num2)
			{
				num2 = y;
			}
			else if (y < num)
			{
				num = y;
			}
		}
		// This is zero for a flat mesh, which makes the lerp factor NaN or infinite.
		float num3 = num2 - num;
		UIVertex uivertex = default(UIVertex);
		for (int j = 0; j < helper.currentVertCount; j++)
		{
			helper.PopulateUIVertex(ref uivertex, j);
			uivertex.color = Color32.Lerp(this.OverrideAlpha(this.bottomColor), this.OverrideAlpha(this.topColor), (uivertex.position.y - num) / num3);
			helper.SetUIVertex(uivertex, j);
		}
	}

	private Color OverrideAlpha(Color col)
	{
		Graphic targetGraphic = this.GetTargetGraphic();
		if (targetGraphic != null)
		{
			// Uses the graphic's alpha so fades on the component still apply over the gradient.
			col.a = targetGraphic.color.a;
		}
		return col;
	}
}
