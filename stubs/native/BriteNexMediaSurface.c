/* Stands in for the BriteNexMediaSurface native plugin (Android) used by ExoAndroidMoviePlayer: the surface and texture that the phone's
   player draws into. Nothing is drawn; the size that the player sets reaches the registered callback as TEXTURE_RESIZED. */
typedef void (*cb_t)(int evt, int code, const char *msg);
enum { TEXTURE_RESIZED = 1 };

static cb_t cb;
static int surface, texture;

static void render_event(int id) { (void)id; }

void *BRITENEX_AndroidNative_GetRenderEventFunc(void) { return (void *)render_event; }
void *BRITENEX_AndroidNative_GetSurfaceObject(void) { return &surface; }
void *BRITENEX_AndroidNative_GetTextureNativePtr(void) { return &texture; }
void BRITENEX_AndroidNative_SetNativeCallback(cb_t fp) { cb = fp; }
void BRITENEX_AndroidNative_SetSize(int width, int height) { (void)width; (void)height; if (cb) cb(TEXTURE_RESIZED, 0, ""); }
