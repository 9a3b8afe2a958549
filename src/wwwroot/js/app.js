// The page's script: the JavaScript functions the client code invokes.
window.getOnlineStatus = () => navigator.onLine;

window.Focus = (id) => document.getElementById(id)?.focus();

window.focusElement = (element) => element?.focus();

window.beep = () => {
    const context = new AudioContext();
    const oscillator = context.createOscillator();
    oscillator.connect(context.destination);
    oscillator.start();
    oscillator.stop(context.currentTime + 0.2);
};

// A selling page is reached from the dashboard, which stores its address first, or from another
// page of the running program (billing to replacement and back); a page reached by a typed
// address or a reload (the address this document was loaded at) answers false and goes back home.
window.storePreviousUrl = () => sessionStorage.setItem('previousUrl', location.href);
const loadedAt = location.href;

window.checkNavigation = (page) => {
    const cameFromHome = sessionStorage.getItem('previousUrl') !== null || location.href !== loadedAt;
    sessionStorage.removeItem('previousUrl');
    return page?.invokeMethodAsync('NavigationCheckResult', cameFromHome);
};

window.scrollContainerToBottom = (id) => {
    const element = document.getElementById(id);
    if (element) element.scrollTop = element.scrollHeight;
};

window.ScrollTop = (id) => document.getElementById(id)?.scrollBy(0, -100);

window.ScrollDown = (id) => document.getElementById(id)?.scrollBy(0, 100);
