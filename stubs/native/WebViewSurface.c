/* Stands in for the WebViewSurface native plugin (Android) used by AndroidWebView: the surface that the phone's browser draws into,
   made from the program's texture. Nothing is drawn. */
static int surface, surface_texture;
static void *texture;

void CM_WebView_Surface_Init(void) {}
void CM_WebView_Surface_Shutdown(void) { texture = 0; }
void *CM_WebView_Surface_GetObject(void) { return &surface; }
void CM_WebView_Surface_SetTextureParams(int width, int height) { (void)width; (void)height; }
void *CM_WebView_Surface_GetSurfaceTexture(void) { return &surface_texture; }
void *CM_WebView_Surface_GetNativeTexture(void) { return texture; }
void *CM_WebView_Surface(void *tex, int width, int height) { (void)width; (void)height; texture = tex; return &surface; }
void CM_WebView_Surface_SetEventBase(int event_base) { (void)event_base; }
