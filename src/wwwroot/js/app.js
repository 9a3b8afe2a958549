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

// A selling page is reached from the dashboard, which stores its address first; a page reached
// otherwise (typed address, reload) answers false and the page goes back home.
window.storePreviousUrl = () => sessionStorage.setItem('previousUrl', location.href);

window.checkNavigation = (page) => {
    const cameFromHome = sessionStorage.getItem('previousUrl') !== null;
    sessionStorage.removeItem('previousUrl');
    return page?.invokeMethodAsync('NavigationCheckResult', cameFromHome);
};

window.scrollContainerToBottom = (id) => {
    const element = document.getElementById(id);
    if (element) element.scrollTop = element.scrollHeight;
};

window.ScrollTop = (id) => document.getElementById(id)?.scrollBy(0, -100);

window.ScrollDown = (id) => document.getElementById(id)?.scrollBy(0, 100);
