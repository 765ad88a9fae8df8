/* The display screens' script: polls the screen's data (Display/GetDisplayData/{id}, or the action a design names),
   hands it to the design's scripts/screen.js (which sets Display.render), and posts the screen's commands
   (Display/Interact, Display/ReportDefect, Display/ClearDefect). The page may set window.displayConfig =
   { baseUrl, id, securityToken }; otherwise they come from this script's own URL and the page's URL. */
var Display = (function () {
    var D = {}, cfg = window.displayConfig || {}, me = document.currentScript, data, lastModified, timer;

    function query(name) {
        var m = new RegExp('[?&]' + name + '=([^&#]*)', 'i').exec(location.search);
        return m ? decodeURIComponent(m[1].replace(/\+/g, ' ')) : '';
    }

    D.base = cfg.baseUrl || (me && me.src ? me.src.replace(/\/Scripts\/display\.js.*$/i, '') : location.pathname.replace(/\/Display\/.*$/i, ''));
    D.id = cfg.id || (/\/Display\/\w+\/(\d+)/i.exec(location.pathname) || [])[1] || query('id');
    D.token = cfg.securityToken != null ? cfg.securityToken : query('securityToken') || query('key');

    D.el = function (id) { return document.getElementById(id); };
    D.text = function (id, value) { var e = D.el(id); if (e) e.textContent = value == null ? '' : value; };
    D.show = function (id, on) { var e = D.el(id); if (e) e.style.display = on ? '' : 'none'; };
    D.img = function (id, name) {
        var e = D.el(id);
        if (!e) return;
        if (name) e.setAttribute('src', D.base + '/Image/Get/' + encodeURIComponent(name));
        e.style.display = name ? '' : 'none';
    };
    D.status = function (type) { return /^(Free|NoUpcoming)/.test(type) ? 'free' : /^Closed/.test(type) ? 'closed' : 'busy'; };
    D.label = function (type) { return { free: 'Free', closed: 'Closed', busy: 'Busy' }[D.status(type)]; };
    D.esc = function (v) {
        return String(v == null ? '' : v).replace(/[&<>"']/g, function (c) { return '&#' + c.charCodeAt(0) + ';'; });
    };
    // A template of the design's templates.html with {{Name}} / {{Name.Sub}} filled from the object, escaped.
    D.fill = function (templateId, o) {
        var t = D.el(templateId);
        return t ? t.innerHTML.replace(/\{\{([\w.]+)\}\}/g, function (m, path) {
            var v = o;
            path.split('.').forEach(function (k) { v = v == null ? v : v[k]; });
            return D.esc(v);
        }) : '';
    };
    // Fills the element with one template per item; items with a meeting type also get Status (free/busy/closed) and Label.
    D.list = function (id, templateId, items) {
        var e = D.el(id);
        if (!e) return;
        e.innerHTML = items.map(function (o) {
            if (o.Type) { o.Status = D.status(o.Type); o.Label = D.label(o.Type); }
            o.Dir = o.Direction && o.Direction !== 'None' ? o.Direction : '';
            return D.fill(templateId, o);
        }).join('');
    };
    D.message = function (text) {
        var e = D.el('message');
        if (!e || !text) return;
        e.textContent = text;
        e.style.display = 'block';
        setTimeout(function () { e.style.display = 'none'; }, 6000);
    };

    function form(o) {
        var a = [];
        for (var k in o) if (o[k] != null && o[k] !== '') a.push(encodeURIComponent(k) + '=' + encodeURIComponent(o[k]));
        return a.join('&');
    }

    function send(method, url, body, ok, fail) {
        var x = new XMLHttpRequest();
        x.open(method, D.base + url, true);
        if (body != null) x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        x.onreadystatechange = function () {
            if (x.readyState !== 4) return;
            if (x.status >= 200 && x.status < 300) { if (ok) ok(x.responseText); } else if (fail) fail(x.status);
        };
        x.send(body);
    }

    function classed(name, on) {
        var c = (' ' + document.body.className + ' ').replace(' ' + name + ' ', ' ');
        document.body.className = (on ? c + name : c).trim();
    }

    // NightTime {Start:"22:00", End:"06:00"} against the screen's own clock (TimeInfo.SeedTime), as NightTimeInfo.IsNightTime.
    function isNight(info) {
        var n = info.NightTime, t = info.TimeInfo && info.TimeInfo.SeedTime;
        if (!n || !t) return false;
        var s = parseInt(n.Start, 10) * 60, e = parseInt(n.End, 10) * 60, m = t.Hour * 60 + t.Minute;
        if (isNaN(s) || isNaN(e) || s === e) return false;
        return e < s ? m >= s || m <= e : m >= s && m <= e;
    }

    function poll() {
        clearTimeout(timer);
        var url = D.dataAction || '/Display/GetDisplayData/' + D.id + '?securityToken=' + encodeURIComponent(D.token || '');
        send('GET', url + (url.indexOf('?') < 0 ? '?' : '&') + '_=' + new Date().getTime(), null, function (t) {
            var info, wait = 20;
            try {
                data = JSON.parse(t);
                info = data.ScreenInfo || {};
                if (info.RefreshContainer && top !== window) return top.location.reload();
                if (lastModified && info.LastModifiedTime !== lastModified) return location.reload();
                lastModified = info.LastModifiedTime;
                wait = info.Paging || wait;
                classed('screen-error', false);
                classed('night', isNight(info));
                D.text('screenInfo', info.CanBeActivated === false ? 'This screen is not active.' : info.IsTrial ? 'Trial' : '');
                D.text('time', info.TimeInfo && info.TimeInfo.Time);
                D.text('date', info.TimeInfo && info.TimeInfo.Date);
                D.img('logo', info.ScreenDetail && info.ScreenDetail.Logo);
                if (D.render) D.render(data);
            } catch (ex) {
                classed('screen-error', true);
                errorHandler.logFormatedError('display data: ' + ex);
            }
            timer = setTimeout(poll, Math.max(wait, 5) * 1000);
        }, function () {
            classed('screen-error', true);
            timer = setTimeout(poll, 20000);
        });
    }
    D.refresh = poll;

    // Asks for the PIN where the item's features require it; the screen data holds its SHA-256 (hex).
    D.pin = function (required, go) {
        var s = data && data.ScreenInfo && data.ScreenInfo.ScreenSecurity, hash = s && s.PinCode;
        if (!required || !hash) return go();
        var p = prompt('PIN');
        if (p == null) return;
        if (sha256(p) === hash) go(); else D.message('Wrong PIN');
    };

    // Type: Book, EndNow, Reschedule, Confirm or Cancel (RoomInteractionType); the answer's message is shown.
    D.interact = function (type, item, duration) {
        D.pin((item.InteractionFeatures || {}).PinCodeRequired, function () {
            send('POST', '/Display/Interact/' + D.id, form({
                Type: type, Duration: duration, MeetingId: item.MeetingId, RoomId: item.RoomId, securityToken: D.token
            }), function (t) {
                try { D.message(JSON.parse(t).message); } catch (ex) { }
                poll();
            }, function () { D.message('The command failed.'); });
        });
    };

    // The commands an item allows: book when free, confirm/release while it awaits confirmation, end or extend when running.
    D.buttons = function (box, item) {
        if (!box || !item) return;
        var f = item.InteractionFeatures || {}, max = item.MaxDurationMinutes || 0, r = item.PeriodDateTimeRange;
        function add(label, type, duration) {
            var b = document.createElement('button');
            b.className = 'cmd cmd-' + type;
            b.textContent = label;
            b.onclick = function () { D.interact(type, item, duration); };
            box.appendChild(b);
        }
        if (D.status(item.Type) === 'free' && f.BookingEnabled)
            [15, 30, 60].forEach(function (m) { if (!max || m <= max) add('Book ' + m + ' min', 'Book', m); });
        if (item.MeetingId && item.NeedsConfirmation && f.ConfirmationEnabled) { add('Confirm', 'Confirm'); add('Release', 'Cancel'); }
        if (item.MeetingId && item.Type === 'Busy' && f.ReschedulingEnabled) {
            add('End now', 'EndNow');
            if (r) add('Extend 15 min', 'Reschedule', Math.round((new Date(r.End) - new Date(r.Start)) / 60000) + 15);
        }
    };

    // Defect options of a room screen: report one (with a comment where allowed), or clear one already reported.
    D.defects = function (id, options) {
        var box = D.el(id);
        if (!box) return;
        box.innerHTML = '';
        (options || []).forEach(function (o) {
            var b = document.createElement('button');
            b.className = 'cmd defect' + (o.IsTriggered ? ' reported' : '');
            b.textContent = o.DisplayName + (o.IsTriggered ? ' (reported)' : '');
            b.onclick = function () {
                var comment = '';
                if (o.IsTriggered) {
                    if (!confirm('Mark "' + o.DisplayName + '" as fixed?')) return;
                } else if (o.AllowCommentAtScreen) {
                    comment = prompt(o.DisplayName);
                    if (comment == null) return;
                } else if (!confirm(o.DisplayName + '?')) return;
                send('POST', '/Display/' + (o.IsTriggered ? 'ClearDefect' : 'ReportDefect'),
                    form({ defectId: o.Id, displayScreenId: D.id, comment: comment, securityToken: D.token }), function () {
                        if (!o.IsTriggered) D.message(o.ConfirmationText);
                        poll();
                    });
            };
            box.appendChild(b);
        });
    };

    // SHA-256 of the text's UTF-8 bytes, as lower-case hex (as the server's sha256encrypt).
    function sha256(text) {
        var s = unescape(encodeURIComponent(text)), len = s.length, K = [], H = [], w = [], m = [], n, c = 0, i, j, out = '';
        for (n = 2; c < 64; n++) {
            for (j = 2; j * j <= n && n % j; j++) { }
            if (j * j > n) {
                if (c < 8) H[c] = Math.pow(n, 1 / 2) * 4294967296 | 0;
                K[c++] = Math.pow(n, 1 / 3) * 4294967296 | 0;
            }
        }
        s += '\x80';
        while (s.length % 64 !== 56) s += '\x00';
        for (i = 0; i < s.length; i++) m[i >> 2] |= s.charCodeAt(i) << (24 - (i % 4) * 8);
        m.push(len / 536870912 | 0, len * 8 | 0);
        function r(x, k) { return x >>> k | x << (32 - k); }
        for (i = 0; i < m.length; i += 16) {
            var a = H.slice(0);
            for (j = 0; j < 64; j++) {
                w[j] = j < 16 ? m[i + j] | 0 : (r(w[j - 15], 7) ^ r(w[j - 15], 18) ^ w[j - 15] >>> 3) + w[j - 7]
                    + (r(w[j - 2], 17) ^ r(w[j - 2], 19) ^ w[j - 2] >>> 10) + w[j - 16] | 0;
                var e = a[4], b = a[0],
                    t1 = a[7] + (r(e, 6) ^ r(e, 11) ^ r(e, 25)) + (e & a[5] ^ ~e & a[6]) + K[j] + w[j] | 0,
                    t2 = (r(b, 2) ^ r(b, 13) ^ r(b, 22)) + (b & a[1] ^ b & a[2] ^ a[1] & a[2]) | 0;
                a.pop();
                a.unshift(t1 + t2 | 0);
                a[4] = a[4] + t1 | 0;
            }
            for (j = 0; j < 8; j++) H[j] = H[j] + a[j] | 0;
        }
        for (i = 0; i < 8; i++) out += ('0000000' + (H[i] >>> 0).toString(16)).slice(-8);
        return out;
    }
    D.sha256 = sha256;

    // Used by the renderer's "file was not found" notice and by any script error: logged on the server.
    window.inErrorMode = false;
    window.errorHandler = {
        logFormatedError: function (text) {
            send('POST', '/Display/LogAjaxJavascriptError', form({ JavascriptError: escape(String(text)), JavascriptException: escape(location.href) }));
        }
    };
    window.onerror = function (msg, src, line) { errorHandler.logFormatedError(msg + ' (' + src + ':' + line + ')'); };

    if (document.readyState === 'loading') document.addEventListener('DOMContentLoaded', poll); else setTimeout(poll, 0);
    return D;
})();
