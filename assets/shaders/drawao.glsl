[vertex]
#version 120
varying vec2 uv;
varying vec2 data;
void main()
{
	uv = gl_MultiTexCoord0.xy;
	data = gl_Normal.xy;
	gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
}
[fragment]
#version 120
uniform sampler2D tex;
uniform float scale;
varying vec2 uv;
varying vec2 data;
void main()
{
	float a = texture2D(tex, uv).a;
	float above = max(gl_FragCoord.y - data.y, 0.0);
	float shade = clamp(1.0 - above / max(scale * 0.5, 1.0), 0.0, 1.0);
	gl_FragColor = vec4(0.0, 0.0, 0.0, a * clamp(0.5 * shade + data.x, 0.0, 1.0));
}
