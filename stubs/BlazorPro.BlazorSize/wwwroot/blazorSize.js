// Stand-in for BlazorPro.BlazorSize's script: reports window resizes and answers media queries.
let handler, timer;
export function listen(ref) {
    stop();
    handler = () => {
        clearTimeout(timer);
        timer = setTimeout(() => ref.invokeMethodAsync('RaiseOnResized', { width: window.innerWidth, height: window.innerHeight }), 100);
    };
    window.addEventListener('resize', handler);
}
export function stop() {
    if (handler) window.removeEventListener('resize', handler);
    clearTimeout(timer);
    handler = null;
}
export const matchMedia = query => window.matchMedia(query).matches;
