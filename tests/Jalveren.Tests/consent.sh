#!/bin/sh
# The test run's browser: xdg-open runs $BROWSER with a consent page's address. Through the cloud
# stand-in it answers the page with consent=$JALVEREN_TEST_CONSENT (allow or deny) as the account
# $JALVEREN_TEST_ACCOUNT, and follows the redirect back to the app's loopback address.
exec curl -sfL --proxy "$HTTPS_PROXY" --cacert "$SSL_CERT_FILE" --noproxy 127.0.0.1,localhost -o /dev/null \
    "$1&account=$JALVEREN_TEST_ACCOUNT&consent=$JALVEREN_TEST_CONSENT"
