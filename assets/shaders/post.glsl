[vertex]
#version 120
varying vec2 uv;
void main()
{
	uv = gl_MultiTexCoord0.xy;
	gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
}
[fragment]
#version 120
uniform sampler2D tex;
uniform float curvature;
uniform float bloom;
uniform vec2 size;
varying vec2 uv;
void main()
{
	vec2 c = uv * 2.0 - 1.0;
	c *= 1.0 + curvature * 0.25 * dot(c, c);
	vec2 p = c * 0.5 + 0.5;
	if (p.x < 0.0 || p.y < 0.0 || p.x > 1.0 || p.y > 1.0)
	{
		gl_FragColor = vec4(0.0, 0.0, 0.0, 1.0);
		return;
	}
	vec3 col = texture2D(tex, p).rgb;
	if (bloom > 0.0)
	{
		vec2 px = 2.0 / size;
		vec3 glow = texture2D(tex, p + vec2(px.x, 0.0)).rgb + texture2D(tex, p - vec2(px.x, 0.0)).rgb
			+ texture2D(tex, p + vec2(0.0, px.y)).rgb + texture2D(tex, p - vec2(0.0, px.y)).rgb;
		col += max(glow * 0.25 - 0.5, 0.0) * bloom;
	}
	gl_FragColor = vec4(col, 1.0);
}
