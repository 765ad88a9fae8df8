// Reception (Orion): the meetings of the screen's rooms, ten to a page, the next page at each refresh.
// Scripts/display.js polls the data and calls Display.render.
(function () {
    var page = 0, size = 10;
    Display.render = function (d) {
        var D = Display, info = d.ScreenInfo || {}, items = d.Items || [], pages = Math.max(1, Math.ceil(items.length / size));
        if (info.ScreenDetail && info.ScreenDetail.Title) D.text('title', info.ScreenDetail.Title);
        page = page % pages;
        D.list('meetings', 'meetingRow', items.slice(page * size, page * size + size));
        D.text('page', pages > 1 ? page + 1 + ' / ' + pages : '');
        page++;
    };
})();
