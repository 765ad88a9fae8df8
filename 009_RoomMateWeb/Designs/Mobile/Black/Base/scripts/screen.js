// Mobile (Black): every room's status now, from Display/GetDisplayDataMobile (RoomStatus items).
// Scripts/display.js polls the data and calls Display.render.
Display.dataAction = '/Display/GetDisplayDataMobile';
Display.render = function (d) {
    Display.list('rooms', 'roomRow', (d.Items || []).map(function (room) {
        var s = room.Status || {};
        return { Name: room.Name, Status: s.Free ? 'free' : 'busy', Label: s.Free ? 'Free' : 'Busy', Period: s.Period, MeetingTitle: room.MeetingTitle, Owner: room.Owner };
    }));
};
