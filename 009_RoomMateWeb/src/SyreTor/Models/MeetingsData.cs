/*
 * Plain data shapes for a list of meetings. Each meeting has a subject, owner contact details, a
 * room, a privacy flag and a period with start, end and preformatted text.
 */
using System;
using System.Collections.Generic;

namespace SyreTor.Models
{
    public class MeetingsData
    {
        public List<Meeting> Meetings { get; set; }
    }

    public class Meeting
    {
        public string Subject { get; set; }
        
        public Owner Owner { get; set; }

        public Period Period { get; set; }

        public string Room { get; set; }

        public bool Private { get; set; }
    }

    public class Owner
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string Mobile { get; set; }
    }

    public class Period
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Formated { get; set; }
    }
}
