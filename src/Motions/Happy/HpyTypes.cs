namespace LyricSpeaker.Motions.Happy
{
	/// <summary>
	/// Happy のサブモーションの種類
	/// </summary>
	public enum HpyMotionType
	{
		A, B, C, D, E, F, G, H, I, WAIT
	}

	/// <summary>
	/// Anchor of a container or shape: a screen corner, an edge, or the centre.
	/// </summary>
	public enum HpyOrigin
	{
		CENTER, TOP_LEFT, TOP_RIGHT, BOTTOM_LEFT, BOTTOM_RIGHT, TOP, BOTTOM, LEFT, RIGHT
	}

	/// <summary>
	/// Side from which a character comes in.
	/// </summary>
	public enum HpyMotionDir
	{
		TOP, RIGHT, BOTTOM, LEFT
	}

	/// <summary>
	/// Vertex colouring of an HpyShape: gradients named from dark to light, or solid.
	/// </summary>
	public enum HpyShapeColorType
	{
		GRD_TOP_BOTTOM, GRD_BOTTOM_TOP, GRD_TOP_RIGHT, GRD_TOP_LEFT, GRD_BOTTOM_LEFT, GRD_BOTTOM_RIGHT, BLACK, WHITE
	}
}
