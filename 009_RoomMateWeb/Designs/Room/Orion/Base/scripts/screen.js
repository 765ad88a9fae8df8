// Room panel (Orion): the room's name, its status now, the next meeting, today's meetings, the commands the screen
// allows and the defects that can be reported. Scripts/display.js polls the data and calls Display.render.
Display.render = function (d) {
    var D = Display, info = d.ScreenInfo || {}, room = info.ScreenDetail || {}, f = info.Display21Features || {},
        items = d.Items || [], now = items[0] || {}, box = D.el('actions');
    D.text('roomName', room.Name);
    D.text('roomInfo', [room.Capacity ? room.Capacity + ' seats' : '', room.Description].filter(Boolean).join(' - '));
    D.img('roomImage', room.ImagePath);
    D.el('status').className = 'status ' + (items.length ? D.status(now.Type) : 'closed');
    D.text('statusText', items.length ? D.label(now.Type) : '');
    D.text('title', now.Title);
    D.text('period', now.Period);
    D.text('owner', now.Owner);
    D.show('next', now.HasNextInfo);
    D.text('nextTitle', now.NextTitle);
    D.text('nextPeriod', now.NextPeriod);
    D.show('today', f.MeetingsTodayInOrionDesign);
    D.list('meetings', 'meetingRow', items.slice(1).filter(function (item) { return /Busy|Future/.test(item.Type); }));
    box.innerHTML = '';
    D.buttons(box, now);
    if (items[1] && items[1].NeedsConfirmation) D.buttons(box, items[1]);
    D.defects('defects', f.DefectReportingInOrionDesign ? info.DefectOptions : []);
};
