#!/usr/bin/python3
"""Stand-in SMTP server: Debian's aiosmtpd receives on 127.0.0.1:25 and keeps each message as
/tmp/printclient-stubs/mail/<time>.eml, headed by its envelope sender and recipients."""
import os
import time

from aiosmtpd.controller import Controller

MAIL = '/tmp/printclient-stubs/mail'


class Keep:
    async def handle_DATA(self, server, session, envelope):
        envelope_lines = 'X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n' % (envelope.mail_from, ', '.join(envelope.rcpt_tos))
        with open(os.path.join(MAIL, '%d.eml' % time.time_ns()), 'wb') as f:
            f.write(envelope_lines.encode() + envelope.original_content)
        return '250 OK'


if __name__ == '__main__':
    os.makedirs(MAIL, exist_ok=True)
    Controller(Keep(), hostname='127.0.0.1', port=25).start()
    while True:
        time.sleep(3600)
