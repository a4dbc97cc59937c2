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
varying vec2 uv;
varying vec4 color;
void main()
{
	vec4 t = texture2D(tex, uv);
	gl_FragColor = vec4(t.rgb * color.a, t.a);
}
