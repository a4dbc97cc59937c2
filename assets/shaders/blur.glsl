[vertex]
#version 120
varying vec2 uv;
varying vec4 color;
void main()
{
	uv = gl_MultiTexCoord0.xy;
	color = gl_Color;
	gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
}
[fragment]
#version 120
uniform sampler2D tex;
uniform vec2 delta;
varying vec2 uv;
varying vec4 color;
void main()
{
	vec4 sum = texture2D(tex, uv) * 0.2270270;
	sum += (texture2D(tex, uv + delta * 1.3846154) + texture2D(tex, uv - delta * 1.3846154)) * 0.3162162;
	sum += (texture2D(tex, uv + delta * 3.2307692) + texture2D(tex, uv - delta * 3.2307692)) * 0.0702703;
	gl_FragColor = sum * color;
}
