namespace SpmEngine {
}
